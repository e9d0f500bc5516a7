/*
 * Sets up console-printing callbacks, creates an add-on base whose alert and warning callbacks
 * write to the console, and starts an HTTP server whose /hello handler replies with the request's
 * method, URI, body length and time. Main then blocks on Console.ReadLine while the server answers
 * requests. After Enter it deletes the server, then the add-on. The closing GC.KeepAlive calls
 * keep every delegate reachable until that point, because the native side holds them as function
 * pointers.
 */
using System;
using System.Text;

namespace MelroBex.Example
{
    /// <summary>
    /// Shows an alert through the add-on base, then answers HTTP requests from a C# handler until Enter is pressed.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            SolveriaCommon.Exception_Handler onException = delegate (string aMessage, int aCode, string aFormattedException)
            {
                Console.WriteLine(aFormattedException);
            };
            SolveriaCommon.AddonBaseCB_ShowAlert showAlert = delegate (string aText, string aTitle)
            {
                Console.WriteLine($"Alert {aTitle}: {aText}");
                return true;
            };
            SolveriaCommon.AddonBaseCB_ShowWarning showWarning = delegate (string aText)
            {
                Console.WriteLine($"Warning: {aText}");
                return true;
            };
            SolveriaCommon.HTTPServer_RequestCallback onRequest = delegate (IntPtr aRequest, int aCallbackId)
            {
                // The first call, with a null buffer and zero length, is made only for its return
                // value, the body size. That size sets the array that the second call fills.
                var body = new byte[SolveriaCommon.HTTPRequest_GetBody(aRequest, null, 0)];
                SolveriaCommon.HTTPRequest_GetBody(aRequest, body, body.Length);
                var answer = Encoding.UTF8.GetBytes($"{SolveriaCommon.HTTPRequest_GetMethod(aRequest)} {SolveriaCommon.HTTPRequest_GetURI(aRequest)}"
                    + $" with {body.Length} bytes, answered by C# at {DateTime.Now:T}\n");
                // The callback id, not the request pointer, says which request is answered: status
                // 200, the UTF-8 bytes with their length, the content type and the reason phrase.
                SolveriaCommon.CompleteHTTPRequest(aCallbackId, 200, answer, answer.Length, "text/plain; charset=utf-8", "OK");
            };

            SolveriaCommon.RegisterExceptionHandler(onException);
            // Only the alert and warning callbacks are given; every other callback slot is null.
            // The version is passed by value with only iMajor set.
            var addon = SolveriaCommon.AddonBase_Create(false, false, 0, new BTVersion { iMajor = 1 }, null, null, null, null, null, null, null,
                showAlert, showWarning, null, null);
            // The alert goes through the add-on to showAlert above, which prints it.
            SolveriaCommon.AddonBase_ShowAlert(addon, 0, "MelroBex example started");

            var server = SolveriaCommon.HTTPServer_Create("MelroBex example");
            SolveriaCommon.HTTPServer_RegisterRequestHandler(server, onRequest, "/hello");
            SolveriaCommon.HTTPServer_StartServer(server);
            // No port is passed to HTTPServer_StartServer, so the port is read back after the
            // start.
            Console.WriteLine($"Serving http://127.0.0.1:{SolveriaCommon.HTTPServer_GetPort(server)}/hello; press Enter to stop.");
            Console.ReadLine();

            SolveriaCommon.HTTPServer_Delete(server);
            SolveriaCommon.AddonBase_Delete(addon);
            // Without these, a delegate could be collected while the server or the add-on still
            // calls it, because nothing managed refers to it after its last use above.
            GC.KeepAlive(onException);
            GC.KeepAlive(onRequest);
            GC.KeepAlive(showAlert);
            GC.KeepAlive(showWarning);
        }
    }
}
