/*
 * Parses command-line arguments into a name-to-value lookup whose names StringDictionary compares
 * case-insensitively. Each argument is split on a leading -, -- or / and on = or :, and at most
 * three parts are kept. A switch without its own value takes the next plain argument as its value,
 * or else "true". When a name repeats, its first value is kept.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace TELREVIO.Utils
{
    public class Arguments
    {
        StringDictionary Parameters;

        public Arguments(string[] Args)
        {
            Parameters = new StringDictionary();
            // E.g. -file:c:\x splits into "", "file" and "c:\x", because only three parts are
            // kept; -v gives "" and "v"; a plain word stays whole.
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Strips one optional quote from each end of a value, so "abc" becomes abc.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string Parameter = null;
            string[] Parts;

            foreach (string Txt in Args)
            {
                Parts = Spliter.Split(Txt, 3);
                // A bare name=value or name:value gives the same parts as -name=value.
                if (Parts.Length == 2 && Parts[0].Length > 0) Parts = new string[] { "", Parts[0], Parts[1] };
                switch (Parts.Length)
                {
                    // A plain word becomes the value of a pending switch; with no switch pending
                    // it is dropped.
                    case 1:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[0] =
                                    Remover.Replace(Parts[0], "$1");
                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        break;

                    // A new switch first settles any pending switch as "true", then waits for its
                    // own value.
                    case 2:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        break;

                    case 3:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }

                        Parameter = Parts[1];

                        if (!Parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Parameter, Parts[2]);
                        }
                        Parameter = null;
                        break;
                }
            }
            // A switch at the very end has no value left to take, so it becomes "true".
            if (Parameter != null)
            {
                if (!Parameters.ContainsKey(Parameter))
                    Parameters.Add(Parameter, "true");
            }
        }

        /// <summary>
        /// Returns null for a name that was not given.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                return (Parameters[Param]);
            }
        }
    }
}
