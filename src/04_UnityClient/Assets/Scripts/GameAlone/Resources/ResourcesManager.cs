/*
 * Pairs a loaded material with a usage counter, and holds a format string for avatar image keys.
 */
using UnityEngine;
using Google.Protobuf;

public class MaterialRef
{
    public Material material;//资源
    public int refCount = 0;//使用次数
    public MaterialRef(Material mat)
    {
        material = mat;
        refCount = 0;
    }
}

public static class ResourcesStatic
{
    //头像图片格式key
    public static string AVATAR_IMG_KEY_FORMAT = "{0}";
}
