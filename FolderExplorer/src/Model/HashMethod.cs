/*
 * Hash algorithm choices; OptionModel defaults to None.
 */
namespace FolderExplorer.Model
{
    public enum HashMethod
    {
        None,
        MD5,
        SHA1,
        SHA256,
    }
}
