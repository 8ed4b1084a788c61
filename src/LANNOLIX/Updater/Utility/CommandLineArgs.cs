/*
 * Parses the process command line once, in the static constructor. Each argument that starts with
 * "--" becomes a key mapped to the argument that follows it, or to an empty string when nothing
 * follows or the next argument is another switch. TryGet looks keys up with the dashes included.
 */
using System.Collections.Generic;
using UnityEngine;
using LANNOLIX.Extensions;

namespace LANNOLIX.Updater.Utility
{
    public static class CommandLineArgs
    {
        static Dictionary<string, string> commandLineArgsDictionary;

        static CommandLineArgs()
        {
            commandLineArgsDictionary = new Dictionary<string, string>();

            var arguments = System.Environment.GetCommandLineArgs();
            for( int i = 0; arguments != null && i < arguments.Length; ++i )
            {
                if( arguments[ i ].StartsWith( "--" ) )
                {
                    string key = arguments[ i ];
                    commandLineArgsDictionary.AddIfNoKeyExists( key, string.Empty );

                    // A value that itself begins with "--" cannot be passed, because it is read as
                    // the next switch.
                    if( i + 1 < arguments.Length && !arguments[ i + 1 ].StartsWith( "--" ) )
                    {
                        // Advancing i consumes the value so it is not scanned as a key. A repeated
                        // switch with a value overwrites the earlier one: "--locale de --locale
                        // fr" yields "fr".
                        commandLineArgsDictionary[ key ] = arguments[ ++i ];
                    }
                }
            }
        }

        public static bool TryGet( string argument, out string value )
        {
            return commandLineArgsDictionary.TryGetValue( argument, out value );
        }
    }
}
