// Stand-in for the vendor's licence-key server client Ekc.KeyCheck, which cannot be had here.
// It holds only what MyLibrary.MyClass uses and always refuses: no key server answers, so
// OpenKeySrv and UpdateLimitKey return false and say why in ErrStr. Nothing makes them succeed.
namespace Ekc
{
    public class KeyCheck
    {
        public uint KeyID { get; set; }
        public int ProgramID { get; set; }
        public int ModuleID { get; set; }
        public int KeyLocation { get; set; }
        public string ErrStr { get; private set; } = string.Empty;

        public bool OpenKeySrv(int option)
        {
            return Refuse();
        }

        public bool UpdateLimitKey(uint uses)
        {
            return Refuse();
        }

        public void CloseKeySrv(int option)
        {
        }

        private bool Refuse()
        {
            ErrStr = "Key server refused key " + KeyID + ": no licence key server is available.";
            return false;
        }
    }
}
