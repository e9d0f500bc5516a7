/*
 * Exercises SolveriaCommon's P/Invoke surface as xUnit facts. The facts cover exception reporting,
 * add-on callbacks, HTTP routing and delayed answers, localization lookup, the shared config, user
 * data through XML and JSON, and material files. Each fact creates its native objects, asserts on
 * what the calls return or what managed delegates recorded, deletes the objects, and ends with
 * GC.KeepAlive on every delegate that the native side held. Buffers are sized with a null-buffer
 * call first. Lists of native elements are walked by following returned pointers until
 * IntPtr.Zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MelroBex.Tests
{
    /// <summary>
    /// The binding's jobs, run through the stand-in for the native core. They stay in one class, so
    /// that they run one at a time: the exception handler and the list of add-ons are the core's own
    /// global state.
    /// </summary>
    public class SolveriaCommonTests
    {
        /// <summary>
        /// Fills only the four callbacks that the facts record through; the other slots get null.
        /// The argument positions match those in the example program's AddonBase_Create call.
        /// </summary>
        private static IntPtr CreateAddon(SolveriaCommon.AddonBaseCB_ProcessCompleted aProcessCompleted = null,
            SolveriaCommon.AddonBaseCB_ProcessFilesOfDirectory aProcessFilesOfDirectory = null,
            SolveriaCommon.AddonBaseCB_ShowAlert aShowAlert = null, SolveriaCommon.AddonBaseCB_ShowWarning aShowWarning = null)
        {
            return SolveriaCommon.AddonBase_Create(false, false, 0, new BTVersion { iMajor = 1 }, aProcessCompleted, null,
                aProcessFilesOfDirectory, null, null, null, null, aShowAlert, aShowWarning, null, null);
        }

        [Fact]
        public void EveryImportResolves()
        {
            // Binds every DllImport of SolveriaCommon at once, so an entry point that the library
            // lacks fails this fact instead of the first fact that calls it.
            Marshal.PrelinkAll(typeof(SolveriaCommon));
        }

        [Fact]
        public void ExceptionsReachTheRegisteredHandler()
        {
            var received = new List<(string, int, string)>();
            SolveriaCommon.Exception_Handler handler = (aMessage, aCode, aFormatted) => received.Add((aMessage, aCode, aFormatted));
            // Both ThrowException, with the given message and code, and the core's own
            // ExceptionTest must reach this handler.
            SolveriaCommon.RegisterExceptionHandler(handler);
            SolveriaCommon.ThrowException("Soubor nenalezen", 42);
            SolveriaCommon.ExceptionTest();
            // Registering null detaches the handler, so later facts do not call into a delegate
            // that is about to be released.
            SolveriaCommon.RegisterExceptionHandler(null);
            GC.KeepAlive(handler);

            // For the first entry the formatted text must carry the message and the code. For the
            // second only its message is known, and it must appear in the formatted text.
            Assert.Equal(2, received.Count);
            Assert.Equal(("Soubor nenalezen", 42), (received[0].Item1, received[0].Item2));
            Assert.Contains("Soubor nenalezen", received[0].Item3);
            Assert.Contains("42", received[0].Item3);
            Assert.Contains(received[1].Item1, received[1].Item3);
        }

        [Fact]
        public void AddonBaseShowsAlertsThroughItsCallbacks()
        {
            var shown = new List<string>();
            SolveriaCommon.AddonBaseCB_ShowAlert showAlert = (aText, aTitle) => { shown.Add($"alert '{aTitle}': {aText}"); return true; };
            SolveriaCommon.AddonBaseCB_ShowWarning showWarning = aText => { shown.Add("warning: " + aText); return true; };
            var addon = CreateAddon(aShowAlert: showAlert, aShowWarning: showWarning);

            // The code 5 does not become the title: the assertion at the end expects an empty
            // title.
            SolveriaCommon.AddonBase_ShowAlert(addon, 5, "Rodina aktualizována");
            SolveriaCommon.AddonBase_ShowWarning(addon, "Pozor");
            var uid = SolveriaCommon.AddonBase_GetUID(addon);
            // A brace-wrapped run of 41 uppercase hex digits, and the same value on a second call.
            Assert.Matches("^\\{[0-9A-F]{41}\\}$", uid);
            Assert.Equal(uid, SolveriaCommon.AddonBase_GetUID(addon));
            SolveriaCommon.AddonBase_Delete(addon);
            GC.KeepAlive(showAlert);
            GC.KeepAlive(showWarning);

            Assert.Equal(new[] { "alert '': Rodina aktualizována", "warning: Pozor" }, shown);
        }

        [Fact]
        public void PreprocessDirectoryCompletesOnceThroughProcessCompleted()
        {
            string path = null;
            int callable = 0;
            int completed = 0;
            SolveriaCommon.AddonBaseCB_ProcessFilesOfDirectory processFiles = (aPath, aCallable) => { path = aPath; callable = aCallable; };
            SolveriaCommon.AddonBaseCB_ProcessCompleted processCompleted = () => completed++;
            var addon = CreateAddon(processCompleted, processFiles);

            // Preprocessing only hands the path and a callable id to processFiles. The completed
            // count stays 0 until that id is completed.
            Assert.True(SolveriaCommon.AddonBase_PreprocessDirectory(addon, "/projekty/dům"));
            Assert.Equal("/projekty/dům", path);
            Assert.Equal(0, completed);
            SolveriaCommon.CompleteCallback_Int(callable, 0);
            // Completing the same id a second time must not run ProcessCompleted again, so the
            // count ends at 1.
            SolveriaCommon.CompleteCallback_Int(callable, 0);
            SolveriaCommon.AddonBase_Delete(addon);
            GC.KeepAlive(processFiles);
            GC.KeepAlive(processCompleted);

            Assert.Equal(1, completed);
        }

        [Fact]
        public async Task HttpServerHandsRequestsToTheLongestRegisteredAddress()
        {
            // Replies with the method, the URI, the IsShortRequest flag and the body, separated by
            // spaces, so each assertion can read all four.
            SolveriaCommon.HTTPServer_RequestCallback echo = (aRequest, aCallbackId) =>
            {
                var body = new byte[SolveriaCommon.HTTPRequest_GetBody(aRequest, null, 0)];
                SolveriaCommon.HTTPRequest_GetBody(aRequest, body, body.Length);
                var answer = Encoding.UTF8.GetBytes($"{SolveriaCommon.HTTPRequest_GetMethod(aRequest)} {SolveriaCommon.HTTPRequest_GetURI(aRequest)}"
                    + $" {SolveriaCommon.HTTPRequest_IsShortRequest(aRequest)} {Encoding.UTF8.GetString(body)}");
                SolveriaCommon.CompleteHTTPRequest(aCallbackId, 200, answer, answer.Length, "text/plain", "OK");
            };
            // Returns at once and answers 50 ms later from a task. CompleteHTTPRequestDelayed
            // returns a stream for the body.
            SolveriaCommon.HTTPServer_RequestCallback later = (aRequest, aCallbackId) => Task.Run(async () =>
            {
                await Task.Delay(50);
                var stream = SolveriaCommon.CompleteHTTPRequestDelayed(aCallbackId, 202, "Accepted");
                var bytes = Encoding.UTF8.GetBytes("..part one, part two");
                // In "..part one, part two", offset 2 with count 9 writes "part one,". Offset 11
                // with count 9 then writes " part two", so the client reads "part one, part two".
                SolveriaCommon.OutputStream_Write(stream, bytes, 2, 9);
                SolveriaCommon.OutputStream_Flush(stream);
                SolveriaCommon.OutputStream_Write(stream, bytes, 11, 9);
                SolveriaCommon.OutputStream_Close(stream);
            });
            var server = SolveriaCommon.HTTPServer_Create("tests");
            // The returned address is kept because it is needed to unregister this handler.
            var echoAddress = SolveriaCommon.HTTPServer_RegisterRequestHandler(server, echo, "/echo");
            SolveriaCommon.HTTPServer_RegisterRequestHandler(server, later, "/echo/later");
            SolveriaCommon.HTTPServer_StartServer(server);
            Assert.True(SolveriaCommon.HTTPServer_IsRunning(server));
            int port = SolveriaCommon.HTTPServer_GetPort(server);
            using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };

            // /echo/a matches no handler exactly and falls to /echo. A bodiless GET reports True,
            // and the empty body leaves a trailing space.
            Assert.Equal("GET /echo/a True ", await client.GetStringAsync("/echo/a"));
            var post = await client.PostAsync("/echo", new StringContent("tělo"));
            Assert.Equal("POST /echo False tělo", await post.Content.ReadAsStringAsync());
            // /echo/later goes to the longer registered address, not to /echo.
            var delayed = await client.GetAsync("/echo/later");
            Assert.Equal(HttpStatusCode.Accepted, delayed.StatusCode);
            Assert.Equal("part one, part two", await delayed.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/other")).StatusCode);
            // After /echo is removed, /echo answers 404 even though /echo/later is still
            // registered, so a longer address does not catch a shorter path.
            SolveriaCommon.HTTPServer_UnregisterRequestHandler(server, echoAddress, null);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/echo")).StatusCode);

            var next = SolveriaCommon.HTTPServer_Create("next");
            // Started from the port the first server holds, with a range of 10, the second server
            // must land on one of the next ten ports.
            SolveriaCommon.HTTPServer_StartServer(next, port, 10);
            Assert.InRange(SolveriaCommon.HTTPServer_GetPort(next), port + 1, port + 10);
            SolveriaCommon.HTTPServer_Delete(next);
            SolveriaCommon.HTTPServer_StopServer(server);
            Assert.False(SolveriaCommon.HTTPServer_IsRunning(server));
            SolveriaCommon.HTTPServer_Delete(server);
            GC.KeepAlive(echo);
            GC.KeepAlive(later);
        }

        [Fact]
        public void LanguagesAreFoundByIndexCodeAndSystemId()
        {
            var info = new SolveriaCommon.LangInfo();
            // Two languages are listed. Index 1 is Czech with all five codes, and index 2 is past
            // the end, so the call returns false.
            Assert.Equal(2, SolveriaCommon.LocalizationManager_GetLanguagesCount());
            Assert.True(SolveriaCommon.LocalizationManager_GetLanguage(ref info, 1));
            Assert.Equal(("cs", "cs-CZ", "Čeština", 1029, "cs"), (info.iShortCode, info.iFullCode, info.iDisplayName, info.iWindowsId, info.iOSXId));
            Assert.False(SolveriaCommon.LocalizationManager_GetLanguage(ref info, 2));

            // A null code gives en-US. Windows id 1033 gives English, and the OS X id "cs" gives
            // Czech.
            SolveriaCommon.LocalizationManager_GetLang(ref info, null);
            Assert.Equal("en-US", info.iFullCode);
            SolveriaCommon.LocalizationManager_GetLang(ref info, "cs-CZ");
            Assert.Equal("cs", info.iShortCode);
            SolveriaCommon.LocalizationManager_GetLangFromWindows(ref info, 1033);
            Assert.Equal("en", info.iShortCode);
            SolveriaCommon.LocalizationManager_GetLangFromOSX(ref info, "cs");
            Assert.Equal("cs", info.iShortCode);
        }

        [Fact]
        public void ReloadLocalizationsCallsTheLiveStatusHandlers()
        {
            int reloads = 0;
            SolveriaCommon.StatusHandler_ReloadLocalizations reload = () => reloads++;
            var addon = CreateAddon();
            SolveriaCommon.AddonBase_RegisterStatusHandler(addon, null, null, null, null, null, reload);

            // Of the two calls made while the add-on is alive, only one may reach the handler. The
            // call after AddonBase_Delete must reach none, or the count would not end at 1.
            SolveriaCommon.LocalizationManager_ReloadLocalizations(true);
            SolveriaCommon.LocalizationManager_ReloadLocalizations(false);
            SolveriaCommon.AddonBase_Delete(addon);
            SolveriaCommon.LocalizationManager_ReloadLocalizations(false);
            GC.KeepAlive(reload);

            Assert.Equal(1, reloads);
        }

        [Fact]
        public void ConfigReadsItsFileIntoOneSharedConfig()
        {
            var file = Path.GetTempFileName();
            // The file mixes CRLF and LF line ends. "query=a=b" is split at its first '=', and a
            // line with no '=' becomes a key with an empty value.
            File.WriteAllText(file, "query=a=b\r\nverbose=1\nquiet=false\nno value here\n");
            SolveriaCommon.Config_Initialize(file);
            var config = SolveriaCommon.Config_Create();
            var other = SolveriaCommon.Config_Create();

            Assert.Equal("a=b", SolveriaCommon.Config_GetProperty(config, "query"));
            Assert.Equal("", SolveriaCommon.Config_GetProperty(config, "no value here"));
            // "1" reads as true and "false" as false. "a=b" is neither, so query gives its
            // default, and so does a missing key.
            Assert.True(SolveriaCommon.Config_GetBoolProperty(config, "verbose", false));
            Assert.False(SolveriaCommon.Config_GetBoolProperty(config, "quiet", true));
            Assert.True(SolveriaCommon.Config_GetBoolProperty(config, "query", true));
            Assert.True(SolveriaCommon.Config_GetBoolProperty(config, "missing", true));
            // Config_Initialize loads one shared config, so a value set through one handle is read
            // back through the other.
            Assert.True(SolveriaCommon.Config_SetProperty(config, "quiet", "true"));
            Assert.True(SolveriaCommon.Config_GetBoolProperty(other, "quiet", false));
            SolveriaCommon.Config_Delete(other);
            SolveriaCommon.Config_Delete(config);
            File.Delete(file);
        }

        [Fact]
        public void UserDataRoundTripsThroughXml()
        {
            var userData = SolveriaCommon.SolveriaUserData_Create();
            Assert.True(SolveriaCommon.SolveriaUserData_IsDefault(userData));
            var properties = SolveriaCommon.SolveriaUserData_GetProperties(userData);
            SolveriaCommon.SolveriaXMLProperties_SetUniquePropertyValue(properties, "Name", "Dveře <1>");
            SolveriaCommon.SolveriaXMLProperties_SetUniquePropertyValue(properties, "Width", "800");
            // Setting Width a second time replaces it instead of adding a second Width, so the
            // walk below finds 900 once.
            SolveriaCommon.SolveriaXMLProperties_SetUniquePropertyValue(properties, "Width", "900");
            var raw = Encoding.UTF8.GetBytes("<b>&amp;</b>");
            // The raw bytes are kept as CDATA and come back as the same text, with &amp; still
            // literal.
            SolveriaCommon.SolveriaXMLProperties_SetUniquePropertyCDataValue(properties, "Raw", raw, raw.Length);
            var xml = new byte[SolveriaCommon.SolveriaUserData_Serialize(userData, null, 0)];
            SolveriaCommon.SolveriaUserData_Serialize(userData, xml, xml.Length);

            var copy = SolveriaCommon.SolveriaUserData_Create();
            // ReadFromMemory returns 0 on success and nonzero on a parse failure.
            Assert.Equal(0, SolveriaCommon.SolveriaUserData_ReadFromMemory(copy, xml, xml.Length));
            var read = SolveriaCommon.SolveriaUserData_GetProperties(copy);
            var names = new List<string>();
            // The properties come back as sibling elements in the order they were set: Name,
            // Width, Raw.
            for (var property = SolveriaCommon.SolveriaXMLProperties_GetFirstUniqueProperty(read); property != IntPtr.Zero;
                property = SolveriaCommon.TiXmlElement_NextSibling(property))
            {
                names.Add(SolveriaCommon.TiXmlElement_Name(property) + "=" + SolveriaCommon.TiXmlElement_TextValue(property));
            }
            Assert.Equal(new[] { "Name=Dveře <1>", "Width=900", "Raw=<b>&amp;</b>" }, names);
            Assert.Equal("?", SolveriaCommon.SolveriaXMLProperties_GetUniquePropertyValueOrDefault(read, "Height", "?"));
            // ClearUniqueProperty returns true when it removed the property, after which
            // HasUniquePropertyValue is false.
            Assert.True(SolveriaCommon.SolveriaXMLProperties_ClearUniqueProperty(read, "Name"));
            Assert.False(SolveriaCommon.SolveriaXMLProperties_HasUniquePropertyValue(read, "Name"));

            // The mismatched closing tag must fail the parse and leave an error message behind.
            // MakeDefault then returns the object to the state a new one has.
            var broken = Encoding.UTF8.GetBytes("<UserData><Properties></UserData>");
            Assert.NotEqual(0, SolveriaCommon.SolveriaUserData_ReadFromMemory(copy, broken, broken.Length));
            Assert.NotEqual("", SolveriaCommon.SolveriaUserData_GetLastParseErrorMsg(copy));
            SolveriaCommon.SolveriaUserData_MakeDefault(copy);
            Assert.True(SolveriaCommon.SolveriaUserData_IsDefault(copy));
            SolveriaCommon.SolveriaUserData_Delete(copy);
            SolveriaCommon.SolveriaUserData_Delete(userData);
        }

        [Fact]
        public void UserDataRoundTripsThroughJsonWithNamedDataAndPropertySets()
        {
            const string json = "{\"Properties\":{\"Name\":\"Okno\"},\"PropertySets\":{\"Pset_Window\":{\"FireRating\":\"EI30\"},"
                + "\"Pset_Glass\":{\"Layers\":\"3\"}},\"Geometry\":{\"Width\":\"1200\"}}";
            var userData = SolveriaCommon.SolveriaUserData_Create();
            SolveriaCommon.SolveriaUserData_FromJson(userData, json);
            // The JSON must come back byte for byte, so key order survives the round trip.
            Assert.Equal(json, SolveriaCommon.SolveriaUserData_ToJson(userData));

            // A top-level key other than Properties and PropertySets, such as Geometry, is kept as
            // named data.
            Assert.True(SolveriaCommon.SolveriaUserData_HasData(userData, "Geometry"));
            var geometry = SolveriaCommon.SolveriaUserData_GetData(userData, "Geometry");
            Assert.Equal("{\"Width\":\"1200\"}", SolveriaCommon.SolveriaXMLProperties_ToJson(geometry));
            SolveriaCommon.SolveriaUserData_ClearData(userData, "Geometry");
            Assert.False(SolveriaCommon.SolveriaUserData_HasData(userData, "Geometry"));

            var sets = SolveriaCommon.SolveriaUserData_GetPropertySets(userData);
            var names = new List<string>();
            // The property sets are walked in their JSON order. A name that no set has returns
            // IntPtr.Zero.
            for (var set = SolveriaCommon.SolveriaXMLPropertySets_GetFirstSet(sets); set != IntPtr.Zero; set = SolveriaCommon.SolveriaXMLPropertySets_NextSet(set))
            {
                names.Add(SolveriaCommon.SolveriaXMLPropertySet_GetName(set));
            }
            Assert.Equal(new[] { "Pset_Window", "Pset_Glass" }, names);
            var glass = SolveriaCommon.SolveriaXMLPropertySets_GetSet(sets, "Pset_Glass");
            Assert.Equal("3", SolveriaCommon.SolveriaXMLProperties_GetUniquePropertyValue(glass, "Layers"));
            Assert.Equal(IntPtr.Zero, SolveriaCommon.SolveriaXMLPropertySets_GetSet(sets, "Pset_Door"));
            SolveriaCommon.SolveriaUserData_Delete(userData);
        }

        [Fact]
        public void MaterialFileGivesTheUserDataAtAPath()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<Materials><Material><UserData><Properties><Name>Beton</Name></Properties></UserData></Material></Materials>");
            var parser = SolveriaCommon.CMaterialXMLParser_Create();
            var userData = SolveriaCommon.SolveriaUserData_Create();

            // Parse returns 0 for a readable file. A slash-separated element path then fills
            // userData, and a path that is not in the file returns false.
            Assert.Equal(0, SolveriaCommon.CMaterialXMLParser_Parse(parser, file));
            Assert.True(SolveriaCommon.CMaterialXMLParser_GetUserData(parser, "Materials/Material/UserData", userData));
            Assert.Equal("Beton", SolveriaCommon.SolveriaXMLProperties_GetUniquePropertyValue(SolveriaCommon.SolveriaUserData_GetProperties(userData), "Name"));
            Assert.False(SolveriaCommon.CMaterialXMLParser_GetUserData(parser, "Materials/Texture", userData));
            // A file that does not exist makes Parse return nonzero.
            Assert.NotEqual(0, SolveriaCommon.CMaterialXMLParser_Parse(parser, file + ".missing"));
            SolveriaCommon.SolveriaUserData_Delete(userData);
            SolveriaCommon.CMaterialXMLParser_Delete(parser);
            File.Delete(file);
        }
    }
}
