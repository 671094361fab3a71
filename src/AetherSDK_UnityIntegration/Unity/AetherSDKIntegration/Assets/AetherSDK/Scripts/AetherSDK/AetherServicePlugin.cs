using System;

namespace Aether {
    /// <summary>
    /// Marks a class for SDK discovery. id is the key used by getService and by dispatch message
    /// prefixes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class AetherServicePlugin : Attribute
    {
        public readonly string id;
        public AetherServicePlugin(string id) { this.id = id; }
    }
}
