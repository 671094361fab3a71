using UnityEngine;
using Newtonsoft.Json;
