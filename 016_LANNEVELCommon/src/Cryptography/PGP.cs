using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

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
                // gpg takes a clear-signed text's digest from its "Hash:" armour header, MD5 when
                // there is none (as in the X-PGP-Sig form), so the text and its signature are
                // checked as a detached pair, whose digest is the one the signature names.
                Match oParts = Regex.Match(clearSignedText, @"^-----BEGIN PGP SIGNED MESSAGE-----\r?\n(?:[^\r\n]+\r?\n)*\r?\n(.*?)\r?\n(-----BEGIN PGP SIGNATURE-----.*)$", RegexOptions.Singleline);
                if (!oParts.Success)
                {
                    return false;
                }
                string strMessage = Path.Combine(strHome, "message.txt");
                File.WriteAllText(strMessage, Regex.Replace(oParts.Groups[1].Value, "^- ", "", RegexOptions.Multiline));
                File.WriteAllText(strMessage + ".asc", oParts.Groups[2].Value);
                return Run(strHome, "--import \"" + publicKeyRing + "\"") == 0
                    && Run(strHome, "--verify \"" + strMessage + ".asc\" \"" + strMessage + "\"") == 0;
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
