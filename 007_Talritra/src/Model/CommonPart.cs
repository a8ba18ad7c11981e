namespace Talritra.Model
{
    /// <summary>
    /// Two paths split into their shared prefix and the rest of each.
    /// </summary>
    public class CommonPart
    {
        public string Common { get; set; }
        public string First { get; set; }
        public string Secondary { get; set; }
    }
}
