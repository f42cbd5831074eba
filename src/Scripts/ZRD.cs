using SimpleJSON;

//ZRD: the MW3 reader data format. Lets reader entries be walked by path, e.g. node.ZRDnode("LIMITS/YAW").
public static class ZRD
{
    public static JSONNode ZRDnode(this JSONNode root, string path)
    {
        return ZMechDFN.ZRDnode(root, path);
    }
}
