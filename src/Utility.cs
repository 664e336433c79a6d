using System;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using ExchangeConnectorSettings;

namespace PS.MelveNex 
{
    /// <summary>
    /// Helpers shared by the cmdlets.
    /// </summary>
    class Utility
    {
        /// <summary>Checks if the powershell work as amministrator, used on cmdlets set</summary>
        /// <returns>True if the current user is an administrator else False</returns>
        public static bool IsUserAdministrator()
        {
            // Any failure while checking the identity is treated as not an administrator, so the
            // calling cmdlet refuses to act.
            bool isAdmin;
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException )
            {
                isAdmin = false;
            }
            catch (Exception )
            {
                isAdmin = false;
            }
            return isAdmin;
        }

        /// <summary>Split the input with a defined delimiter</summary>
        /// <param name="SInput">Input string</param>
        /// <param name="SplitChar">The caracter to use as delimiter</param>
        /// <returns>An array of string divided</returns>
		public static string[] SplitItems(string SInput, char SplitChar) 
		{
            // This does not trim or limit the result, so the number of parts follows the number of
            // delimiters. For example, "a:b" gives {"a","b"}.
            char[] charSeparators = new char[] { SplitChar };
			return(SInput.Split(charSeparators));
		}

        ///<summary>https://en.wikipedia.org/wiki/RFC_5322</summary>
        public static bool isEmail(string inputEmail)
        {
          // A null or empty address is rejected before the regex runs.
          if (inputEmail == null || inputEmail.Length == 0)
          {
              return false;
          }
          else
          {
              string strRegex = @"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}" + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\." + @")+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";
              Regex re = new Regex(strRegex);
              return re.IsMatch(inputEmail);
          }
        }
        

    }
}
