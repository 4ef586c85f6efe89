using System;
using System.Diagnostics;
using System.IO;

namespace LANNEVEL.Common.Cryptography
{
    /// <summary>
    /// Checks PGP signatures with GnuPG.
    /// </summary>
    public class PGP
    {
        private string _strProgram;

        /// <param name="path">The folder that holds the gpg program; gpg is taken from the PATH
        /// when the folder holds none.</param>
        public PGP(string path)
        {
            _strProgram = Path.Combine(path ?? "", "gpg");
            if (!File.Exists(_strProgram))
            {
                _strProgram = "gpg";
            }
        }

        /// <summary>
        /// Whether a clear-signed text carries a good signature by one of the keys in the
        /// armoured public key ring file.
        /// </summary>
        public bool VerifySignature(string clearSignedText, string publicKeyRing)
        {
            string strHome = Path.Combine(Path.GetTempPath(), "pgp" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strHome);
            try
            {
                string strMessage = Path.Combine(strHome, "message.asc");
                File.WriteAllText(strMessage, clearSignedText);
                return Run(strHome, "--import \"" + publicKeyRing + "\"") == 0
                    && Run(strHome, "--verify \"" + strMessage + "\"") == 0;
            }
            finally
            {
                Directory.Delete(strHome, true);
            }
        }

        private int Run(string home, string arguments)
        {
            ProcessStartInfo oStart = new ProcessStartInfo(_strProgram, "--batch --no-tty --homedir \"" + home + "\" " + arguments);
            oStart.UseShellExecute = false;
            oStart.RedirectStandardOutput = true;
            oStart.RedirectStandardError = true;
            using (Process oProcess = Process.Start(oStart))
            {
                oProcess.StandardOutput.ReadToEndAsync();
                oProcess.StandardError.ReadToEnd();
                oProcess.WaitForExit();
                return oProcess.ExitCode;
            }
        }
    }
}
