/*
 * Parses command-line flags into an immutable record and renders the record back into the same
 * flag syntax, so ToString output can be fed to Parse again.
 */
using System;
using System.Collections.Generic;

namespace Eltador.Cad.Remote
{
    public record ApplicationArgs(int Port, bool WaitDebugger, int RestartAttempt)
    {
        /// <summary>
        /// A flag with a value advances i to consume the next element, so a missing value throws
        /// from args[++i] and non-numeric text throws from int.Parse; absent flags keep the
        /// defaults of port 0, no wait and attempt 0.
        /// </summary>
        public static ApplicationArgs Parse(ReadOnlySpan<string> args) {
            var result = new ApplicationArgs(Port: 0, WaitDebugger: false, RestartAttempt: 0);
            for (var i = 0; i < args.Length; i++) {
                var arg = args[i];
                result = arg switch {
                    "--port" => result with {Port = int.Parse(args[++i])},
                    "--wait-debugger" => result with {WaitDebugger = true},
                    "--restart-attempt" => result with {RestartAttempt = int.Parse(args[++i])},
                    _ => throw new ArgumentException($"Unknown argument '{arg}'")
                };
            }

            return result;
        }
        
        /// <summary>
        /// Port is always written, even when 0, while the attempt is written only when positive;
        /// for example, port 5000 with attempt 2 gives "--port 5000 --restart-attempt 2".
        /// </summary>
        public override String ToString() {
            var result = new List<string>() {$"--port {Port}"};
            
            if (WaitDebugger)
                result.Add("--wait-debugger");
            
            if (RestartAttempt > 0)
                result.Add($"--restart-attempt {RestartAttempt}");
            
            return string.Join(" ", result);
        }
    }
}
