using System.Collections.Generic;

namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {
        public Sebienreport()
        {

        }

        // Each value of a caller's list as a bind variable (:tcName0, :tcName1, ... joined by tcSeparator), its value kept in toBinds for the command.
        private static string Bindlist(string[] taValues, string tcName, string tcSeparator, Dictionary<string, string> toBinds)
        {
            var laBinds = new string[taValues.Length];
            for (int i = 0; i < taValues.Length; i++)
            {
                // Keys omit the colon used in the placeholder, and calling again with the same
                // tcName overwrites earlier values.
                toBinds[tcName + i] = taValues[i];
                laBinds[i] = ":" + tcName + i;
            }
            // An empty taValues array gives an empty string.
            return string.Join(tcSeparator, laBinds);
        }
    }
}
