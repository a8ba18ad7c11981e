namespace Talritra.Model.Raw.CSIS
{
    /// <summary>
    /// What the cluster service told about one realm; Version is the raw dotted text.
    /// </summary>
    public class Info
    {
        public string Realm { get; set; }
        public string Version { get; set; }
    }
}
