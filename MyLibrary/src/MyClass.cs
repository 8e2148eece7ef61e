/*
 * Opens a key server session on construction and calls UpdateLimitKey with 1; any setup failure is
 * logged, not rethrown. The finalizer closes the session.
 */
using System;

namespace MyLibrary
{
    public class MyClass
    {
        private Ekc.KeyCheck Kc;

        public MyClass()
        {
            try
            {
                Kc = new Ekc.KeyCheck();
                Kc.KeyID = 1308174433u;
                Kc.ProgramID = 0;
                Kc.ModuleID = 0;
                Kc.KeyLocation = 0;

                // A failed open throws, so UpdateLimitKey is skipped; each failure message comes
                // from ErrStr.
                if (!Kc.OpenKeySrv(0))
                {
                    throw new Exception(Kc.ErrStr);
                }

                if (!Kc.UpdateLimitKey(1u))
                {
                    throw new Exception(Kc.ErrStr);
                }
            }
            catch (Exception ex)
            {
                EllaLioSupport.Helper.WriteLogEntries(ex, "KeyCheck");
            }
        }

        ~MyClass()
        {
            Kc.CloseKeySrv(0);
        }
    }
}
