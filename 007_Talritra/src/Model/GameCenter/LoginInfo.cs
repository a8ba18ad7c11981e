namespace Talritra.Model.GameCenter
{
    /// <summary>
    /// The game center's login as the native API reported it, plus the version and build the
    /// cluster service gives for its realm.
    /// </summary>
    public class LoginInfo
    {
        public bool ErrorsOccurred { get; set; }
        public string lgcId { get; set; }
        public string gameId { get; set; }
        public string userName { get; set; }
        public string realm { get; set; }
        public System.Version version { get; set; }
        public int build { get; set; }
    }
}
