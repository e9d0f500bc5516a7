// Stand-in for SolveRia_Common_Pelritor, the add-on's native core library, which can't be had here.
// It exports every entry point that MelroBex/src/SolveriaCommon.cs imports, with the types that its
// declarations marshal, and does plain work: it keeps what it is handed and hands it back, calls the C#
// callbacks where the binding says that the core does, serves HTTP on 127.0.0.1 through libmicrohttpd,
// keeps user data as TinyXML and reads JSON through cJSON. The core's own knowledge (its web interface,
// browser window, network checks, translations and IFC definitions) is not rebuilt: those calls do
// nothing, or answer empty, 0 or false.
#include <arpa/inet.h>
#include <cjson/cJSON.h>
#include <microhttpd.h>
#include <tinyxml.h>
#include <algorithm>
#include <condition_variable>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <functional>
#include <list>
#include <map>
#include <mutex>
#include <random>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

// ---- Strings ----

/// <summary>
/// LPWStr arrives as UTF-16; the stand-in keeps its text as UTF-8.
/// </summary>
static std::string ToUtf8(const char16_t* aText)
{
    std::string result;
    for (; aText && *aText; ++aText)
    {
        uint32_t c = *aText;
        if (c >= 0xD800 && c < 0xDC00 && aText[1] >= 0xDC00 && aText[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++aText - 0xDC00);
        }
        int extra = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        static const unsigned char kLead[] = { 0x00, 0xC0, 0xE0, 0xF0 };
        result += char(kLead[extra] | (c >> (6 * extra)));
        for (int i = extra - 1; i >= 0; --i)
        {
            result += char(0x80 | ((c >> (6 * i)) & 0x3F));
        }
    }
    return result;
}

static std::u16string ToUtf16(const std::string& aText)
{
    std::u16string result;
    for (size_t i = 0; i < aText.size();)
    {
        unsigned char lead = aText[i++];
        int extra = lead < 0x80 ? 0 : lead < 0xE0 ? 1 : lead < 0xF0 ? 2 : 3;
        uint32_t c = extra ? lead & (0x3F >> extra) : lead;
        for (; extra > 0 && i < aText.size(); --extra)
        {
            c = (c << 6) | (aText[i++] & 0x3F);
        }
        if (c >= 0x10000)
        {
            result += char16_t(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        result += char16_t(c);
    }
    return result;
}

/// <summary>
/// A BSTR as .NET on Linux allocates and frees it: one malloc'd block of 4 zero bytes, the length in
/// bytes, the UTF-16 text and a 0. The pointer is to the text.
/// </summary>
static char16_t* Bstr(const std::u16string& aText)
{
    uint32_t bytes = uint32_t(aText.size() * sizeof(char16_t));
    char* block = (char*)calloc(1, 8 + bytes + sizeof(char16_t));
    memcpy(block + 4, &bytes, 4);
    memcpy(block + 8, aText.data(), bytes);
    return (char16_t*)(block + 8);
}

static char16_t* Bstr(const std::string& aText)
{
    return Bstr(ToUtf16(aText));
}

// ---- Exceptions ----

typedef void (*Exception_Handler)(const char* aMessage, int aCode, const char16_t* aFormattedException);
static Exception_Handler gExceptionHandler = nullptr;

EXPORT void RegisterExceptionHandler(Exception_Handler aHandler)
{
    gExceptionHandler = aHandler;
}

static void Throw(const std::string& aMessage, int aCode)
{
    if (gExceptionHandler)
    {
        std::u16string formatted = ToUtf16("Exception " + std::to_string(aCode) + ": " + aMessage);
        gExceptionHandler(aMessage.c_str(), aCode, formatted.c_str());
    }
}

EXPORT void ThrowException(const char16_t* aMessage, int aCode)
{
    Throw(ToUtf8(aMessage), aCode);
}

EXPORT void ExceptionTest()
{
    Throw("Test exception", 1);
}

// ---- Async Requests ----

/// <summary>
/// What C# completes a completable id with.
/// </summary>
struct Completion
{
    int iCode;
    std::string iData;
    std::string iContentType;
    struct OutputStream* iStream;
};

/// <summary>
/// One lock and one condition for everything that C# threads and server threads share.
/// </summary>
static std::mutex gLock;
static std::condition_variable gChanged;
static std::map<int, std::function<void(const Completion&)>> gCompletables;
static int gNextCompletable = 1;

static int AddCompletable(std::function<void(const Completion&)> aOnComplete)
{
    std::lock_guard<std::mutex> lock(gLock);
    gCompletables[gNextCompletable] = aOnComplete;
    return gNextCompletable++;
}

static void Complete(int aCompletableId, const Completion& aCompletion)
{
    std::function<void(const Completion&)> onComplete;
    {
        std::lock_guard<std::mutex> lock(gLock);
        auto found = gCompletables.find(aCompletableId);
        if (found == gCompletables.end())
        {
            return;
        }
        onComplete = found->second;
        gCompletables.erase(found);
    }
    onComplete(aCompletion);
}

EXPORT void CompleteCallback_Int(int aCompletableId, int aResultCode)
{
    Complete(aCompletableId, { aResultCode });
}

EXPORT void CompleteCallback_String(int aCompletableId, int aResultCode, const char16_t*)
{
    Complete(aCompletableId, { aResultCode });
}

EXPORT void CompleteCallback_Strings(int aCompletableId, int aResultCode, const char16_t*, const char16_t*)
{
    Complete(aCompletableId, { aResultCode });
}

// ---- Localization ----

#pragma pack(push, 1)
struct LangInfo
{
    char16_t iShortCode[3];
    char16_t iFullCode[6];
    char16_t iDisplayName[64];
    int32_t iWindowsId;
    char16_t iOSXId[32];
};
#pragma pack(pop)

static const LangInfo kLanguages[] =
{
    { u"en", u"en-US", u"English", 1033, u"en" },
    { u"cs", u"cs-CZ", u"Čeština", 1029, u"cs" },
};
static const int kLanguagesCount = sizeof(kLanguages) / sizeof(kLanguages[0]);

/// <summary>
/// Fills aInfo with the first language that aMatches, or with English.
/// </summary>
static void FindLanguage(LangInfo* aInfo, const std::function<bool(const LangInfo&)>& aMatches)
{
    const LangInfo* found = std::find_if(kLanguages, kLanguages + kLanguagesCount, aMatches);
    *aInfo = found == kLanguages + kLanguagesCount ? kLanguages[0] : *found;
}

/// <summary>
/// The stand-in holds no translations.
/// </summary>
static std::string Localize(int)
{
    return std::string();
}

EXPORT char16_t* LocalizationManager_Get(int aCode)
{
    return Bstr(Localize(aCode));
}

EXPORT char16_t* LocalizationManager_GetCode(const char*)
{
    return Bstr(std::string());
}

EXPORT void LocalizationManager_GetLang(LangInfo* aInfo, const char16_t* aIdentificator)
{
    std::u16string id = aIdentificator ? aIdentificator : u"";
    FindLanguage(aInfo, [&](const LangInfo& aLanguage) { return id == aLanguage.iShortCode || id == aLanguage.iFullCode; });
}

EXPORT void LocalizationManager_GetLangFromWindows(LangInfo* aInfo, int aWindowsLangCode)
{
    FindLanguage(aInfo, [&](const LangInfo& aLanguage) { return aLanguage.iWindowsId == aWindowsLangCode; });
}

EXPORT void LocalizationManager_GetLangFromOSX(LangInfo* aInfo, const char* aOSXId)
{
    std::u16string id = ToUtf16(aOSXId ? aOSXId : "");
    FindLanguage(aInfo, [&](const LangInfo& aLanguage) { return id == aLanguage.iOSXId; });
}

EXPORT int32_t LocalizationManager_GetLanguagesCount()
{
    return kLanguagesCount;
}

EXPORT bool LocalizationManager_GetLanguage(LangInfo* aOutLanguage, int32_t aLanguageIndex)
{
    if (aLanguageIndex < 0 || aLanguageIndex >= kLanguagesCount)
    {
        return false;
    }
    *aOutLanguage = kLanguages[aLanguageIndex];
    return true;
}

// ---- AddonBase ----

struct BTVersion
{
    int iMajor;
    int iMinor;
    int iBuild;
};

typedef void (*AddonBaseCB_ProcessCompleted)();
typedef void (*AddonBaseCB_ProcessFilesOfDirectory)(const char16_t* aPath, int aCallable);
typedef bool (*AddonBaseCB_ShowAlert)(const char16_t* aText, const char16_t* aTitle);
typedef bool (*AddonBaseCB_ShowWarning)(const char16_t* aText);
typedef void (*StatusHandler_ReloadLocalizations)();

struct AddonBase
{
    BTVersion iVersion;
    AddonBaseCB_ProcessCompleted iProcessCompleted;
    AddonBaseCB_ProcessFilesOfDirectory iProcessFilesOfDirectory;
    AddonBaseCB_ShowAlert iShowAlert;
    AddonBaseCB_ShowWarning iShowWarning;
    StatusHandler_ReloadLocalizations iReloadLocalizations = nullptr;
    void* iAddonServerWindow = nullptr;
    std::string iAddonSoftware;
    std::string iBrand;
    std::string iServerAddress;
    bool iHideOnClose = false;
    int iPort = 0;
    int iPortRange = 0;
    std::string iUID;
};

static std::list<AddonBase*> gAddons;

EXPORT AddonBase* AddonBase_Create(bool, bool, int, BTVersion aVersion,
    AddonBaseCB_ProcessCompleted aProcessCompleted, void*, AddonBaseCB_ProcessFilesOfDirectory aProcessFilesOfDirectory,
    void*, void*, void*, void*, AddonBaseCB_ShowAlert aShowAlert, AddonBaseCB_ShowWarning aShowWarning, void*, void*)
{
    AddonBase* addon = new AddonBase { aVersion, aProcessCompleted, aProcessFilesOfDirectory, aShowAlert, aShowWarning };
    std::lock_guard<std::mutex> lock(gLock);
    gAddons.push_back(addon);
    return addon;
}

EXPORT void AddonBase_Delete(AddonBase* aAddon)
{
    {
        std::lock_guard<std::mutex> lock(gLock);
        gAddons.remove(aAddon);
    }
    delete aAddon;
}

EXPORT void AddonBase_InitAddon(AddonBase* aAddon, void* aAddonServerWindow, const char* aAddonSoftware,
    const char* aBrand, const char* aServerAddress, bool aHideOnClose)
{
    aAddon->iAddonServerWindow = aAddonServerWindow;
    aAddon->iAddonSoftware = aAddonSoftware ? aAddonSoftware : "";
    aAddon->iBrand = aBrand ? aBrand : "";
    aAddon->iServerAddress = aServerAddress ? aServerAddress : "";
    aAddon->iHideOnClose = aHideOnClose;
}

EXPORT void AddonBase_InitServer(AddonBase* aAddon, int aPort, int aPortRange)
{
    aAddon->iPort = aPort;
    aAddon->iPortRange = aPortRange;
}

EXPORT void AddonBase_ShowAlert(AddonBase* aAddon, int aTitle, const char16_t* aText)
{
    aAddon->iShowAlert(aText, ToUtf16(Localize(aTitle)).c_str());
}

EXPORT void AddonBase_ShowWarning(AddonBase* aAddon, const char16_t* aText)
{
    aAddon->iShowWarning(aText);
}

/// <summary>
/// {41 hex digits}, made once for each add-on.
/// </summary>
EXPORT char16_t* AddonBase_GetUID(AddonBase* aAddon)
{
    if (aAddon->iUID.empty())
    {
        std::random_device random;
        aAddon->iUID = "{";
        for (int i = 0; i < 41; ++i)
        {
            aAddon->iUID += "0123456789ABCDEF"[random() % 16];
        }
        aAddon->iUID += "}";
    }
    return Bstr(aAddon->iUID);
}

EXPORT bool AddonBase_PreprocessDirectory(AddonBase* aAddon, const char16_t* aPath)
{
    AddonBaseCB_ProcessCompleted processCompleted = aAddon->iProcessCompleted;
    int callable = AddCompletable([processCompleted](const Completion&) { processCompleted(); });
    aAddon->iProcessFilesOfDirectory(aPath, callable);
    return true;
}

EXPORT char16_t* AddonBase_DecorateIfcExport(AddonBase*, const char16_t* aPath, const char16_t*, bool)
{
    return Bstr(std::u16string(aPath));
}

EXPORT char16_t* AddonBase_ExecutePlugin(AddonBase*, const char16_t*, const char16_t*)
{
    return Bstr(std::string());
}

EXPORT void AddonBase_RegisterStatusHandler(AddonBase* aAddon, void*, void*, void*, void*, void*,
    StatusHandler_ReloadLocalizations aReloadLocalizations)
{
    aAddon->iReloadLocalizations = aReloadLocalizations;
}

EXPORT void LocalizationManager_ReloadLocalizations(bool aOnlyIfChanged)
{
    if (aOnlyIfChanged)
    {
        return;
    }
    std::vector<StatusHandler_ReloadLocalizations> reloads;
    {
        std::lock_guard<std::mutex> lock(gLock);
        for (AddonBase* addon : gAddons)
        {
            if (addon->iReloadLocalizations)
            {
                reloads.push_back(addon->iReloadLocalizations);
            }
        }
    }
    for (StatusHandler_ReloadLocalizations reload : reloads)
    {
        reload();
    }
}

// The web interface, browser window and network that these serve are not rebuilt.
EXPORT void AddonBase_ExecuteAddonCommand(AddonBase*, int, const char16_t*, const char16_t*) {}
EXPORT void AddonBase_ExecuteAddonCustomCommand(AddonBase*, const char16_t*, const char16_t*, const char16_t*) {}
EXPORT void AddonBase_ShowCefWindow(AddonBase*) {}
EXPORT void AddonBase_CloseCefWindow(AddonBase*) {}
EXPORT void AddonBase_TestNetworkConnectivity(AddonBase*, const char*) {}
EXPORT void AddonBase_SelectionChanged(AddonBase*, void*) {}
EXPORT void AddonBase_ProjectSettingsChanged(AddonBase*, bool) {}
EXPORT void AddonBase_ProjectOpened(AddonBase*) {}
EXPORT void AddonBase_ProjectClosed(AddonBase*) {}
EXPORT void InitProjectSettings(void*, void*, void*) {}
EXPORT void ElementHandler_DefaultRequestHandle(void*, void*) {}
EXPORT void AddonBase_RegisterCustomDataHandler(AddonBase*, void*, void*) {}
EXPORT void AddonBase_RegisterAttributeHandler(AddonBase*, void*, void*, void*, void*, void*, void*) {}
EXPORT void AddonBase_RegisterElementHandler(AddonBase*, void*, void*, void*, void*, void*, void*, void*, void*,
    void*, void*, void*, void*, void*, void*, void*) {}

// ---- HTTP Server ----

struct HTTPServer;

/// <summary>
/// The body of a delayed answer. C# holds one reference until OutputStream_Close, the response another.
/// </summary>
struct OutputStream
{
    std::string iBuffer;
    bool iClosed = false;
    int iReferences = 1;
    HTTPServer* iServer = nullptr;
};

struct HTTPRequest
{
    std::string iMethod;
    std::string iURI;
    std::string iBody;
    bool iAnswered = false;
    Completion iAnswer = { 0 };
};

typedef void (*HTTPServer_RequestCallback)(HTTPRequest* aRequest, int aCallbackId);

struct RequestHandler
{
    std::u16string iAddress;
    HTTPServer_RequestCallback iCallback;
};

struct HTTPServer
{
    std::string iName;
    MHD_Daemon* iDaemon = nullptr;
    int iPort = 0;
    bool iStopping = false;
    std::list<RequestHandler> iHandlers;
};

static void ReleaseStream(void* aStream)
{
    OutputStream* stream = (OutputStream*)aStream;
    std::lock_guard<std::mutex> lock(gLock);
    if (--stream->iReferences == 0)
    {
        delete stream;
    }
}

static ssize_t ReadStream(void* aStream, uint64_t, char* aBuffer, size_t aMax)
{
    OutputStream* stream = (OutputStream*)aStream;
    std::unique_lock<std::mutex> lock(gLock);
    gChanged.wait(lock, [&] { return !stream->iBuffer.empty() || stream->iClosed || stream->iServer->iStopping; });
    if (stream->iBuffer.empty())
    {
        return stream->iClosed ? MHD_CONTENT_READER_END_OF_STREAM : MHD_CONTENT_READER_END_WITH_ERROR;
    }
    size_t count = std::min(aMax, stream->iBuffer.size());
    memcpy(aBuffer, stream->iBuffer.data(), count);
    stream->iBuffer.erase(0, count);
    return count;
}

/// <summary>
/// Gathers the body, hands the request to the handler with the longest address that its path starts
/// with, and waits, on this connection's own thread, until C# completes it.
/// </summary>
static MHD_Result AnswerRequest(void* aServer, MHD_Connection* aConnection, const char* aURL, const char* aMethod,
    const char*, const char* aUploadData, size_t* aUploadSize, void** aRequest)
{
    HTTPServer* server = (HTTPServer*)aServer;
    HTTPRequest* request = (HTTPRequest*)*aRequest;
    if (!request)
    {
        *aRequest = new HTTPRequest { aMethod, aURL };
        return MHD_YES;
    }
    if (*aUploadSize)
    {
        request->iBody.append(aUploadData, *aUploadSize);
        *aUploadSize = 0;
        return MHD_YES;
    }
    std::u16string path = ToUtf16(aURL);
    HTTPServer_RequestCallback callback = nullptr;
    size_t matched = 0;
    {
        std::lock_guard<std::mutex> lock(gLock);
        for (const RequestHandler& handler : server->iHandlers)
        {
            if (path.compare(0, handler.iAddress.size(), handler.iAddress) == 0 && (!callback || handler.iAddress.size() > matched))
            {
                callback = handler.iCallback;
                matched = handler.iAddress.size();
            }
        }
    }
    int id = 0;
    if (callback)
    {
        id = AddCompletable([request](const Completion& aAnswer)
        {
            std::lock_guard<std::mutex> lock(gLock);
            request->iAnswer = aAnswer;
            request->iAnswered = true;
            if (aAnswer.iStream)
            {
                aAnswer.iStream->iReferences++;
            }
            gChanged.notify_all();
        });
        callback(request, id);
    }
    else
    {
        request->iAnswer.iCode = MHD_HTTP_NOT_FOUND;
        request->iAnswered = true;
    }
    Completion answer;
    {
        std::unique_lock<std::mutex> lock(gLock);
        gChanged.wait(lock, [&] { return request->iAnswered || (server->iStopping && gCompletables.erase(id)); });
        if (!request->iAnswered)
        {
            return MHD_NO;
        }
        answer = request->iAnswer;
        if (answer.iStream)
        {
            answer.iStream->iServer = server;
        }
    }
    MHD_Response* response = answer.iStream
        ? MHD_create_response_from_callback(MHD_SIZE_UNKNOWN, 4096, ReadStream, answer.iStream, ReleaseStream)
        : MHD_create_response_from_buffer(answer.iData.size(), answer.iData.data(), MHD_RESPMEM_MUST_COPY);
    if (!answer.iContentType.empty())
    {
        MHD_add_response_header(response, MHD_HTTP_HEADER_CONTENT_TYPE, answer.iContentType.c_str());
    }
    MHD_Result result = MHD_queue_response(aConnection, answer.iCode, response);
    MHD_destroy_response(response);
    return result;
}

static void FreeRequest(void*, MHD_Connection*, void** aRequest, MHD_RequestTerminationCode)
{
    delete (HTTPRequest*)*aRequest;
    *aRequest = nullptr;
}

EXPORT HTTPServer* HTTPServer_Create(const char* aServerName)
{
    return new HTTPServer { aServerName ? aServerName : "" };
}

EXPORT void HTTPServer_StopServer(HTTPServer* aServer)
{
    if (!aServer->iDaemon)
    {
        return;
    }
    {
        std::lock_guard<std::mutex> lock(gLock);
        aServer->iStopping = true;
        gChanged.notify_all();
    }
    MHD_stop_daemon(aServer->iDaemon);
    aServer->iDaemon = nullptr;
    aServer->iPort = 0;
}

EXPORT void HTTPServer_Delete(HTTPServer* aServer)
{
    HTTPServer_StopServer(aServer);
    delete aServer;
}

/// <summary>
/// Listens on 127.0.0.1 at the first free port from aPort to aPort + aRange; port 0 takes any free port.
/// </summary>
EXPORT void HTTPServer_StartServer(HTTPServer* aServer, int32_t aPort, int32_t aRange)
{
    if (aServer->iDaemon)
    {
        return;
    }
    aServer->iStopping = false;
    for (int port = aPort; !aServer->iDaemon && port <= aPort + aRange; ++port)
    {
        sockaddr_in address = {};
        address.sin_family = AF_INET;
        address.sin_port = htons(port);
        address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
        aServer->iDaemon = MHD_start_daemon(MHD_USE_THREAD_PER_CONNECTION | MHD_USE_INTERNAL_POLLING_THREAD, port,
            nullptr, nullptr, AnswerRequest, aServer, MHD_OPTION_SOCK_ADDR, &address,
            MHD_OPTION_NOTIFY_COMPLETED, FreeRequest, nullptr, MHD_OPTION_END);
    }
    if (aServer->iDaemon)
    {
        aServer->iPort = MHD_get_daemon_info(aServer->iDaemon, MHD_DAEMON_INFO_BIND_PORT)->port;
    }
}

EXPORT bool HTTPServer_IsRunning(HTTPServer* aServer)
{
    return aServer->iDaemon != nullptr;
}

EXPORT int HTTPServer_GetPort(HTTPServer* aServer)
{
    return aServer->iPort;
}

EXPORT void HTTPServer_SetServerName(HTTPServer* aServer, const char* aServerName)
{
    aServer->iName = aServerName ? aServerName : "";
}

EXPORT char16_t* HTTPServer_GetServerName(HTTPServer* aServer)
{
    return Bstr(aServer->iName);
}

/// <summary>
/// Keeps aCallback for the address and returns the kept address; a NULL address gets one made up.
/// </summary>
EXPORT const char16_t* HTTPServer_RegisterRequestHandler(HTTPServer* aServer, HTTPServer_RequestCallback aCallback,
    const char16_t* aAddress)
{
    std::lock_guard<std::mutex> lock(gLock);
    std::u16string address = aAddress ? aAddress : ToUtf16("/handler" + std::to_string(aServer->iHandlers.size()) + "/");
    aServer->iHandlers.push_back({ address, aCallback });
    return aServer->iHandlers.back().iAddress.c_str();
}

EXPORT void HTTPServer_UnregisterRequestHandler(HTTPServer* aServer, const char16_t* aHandler, const char16_t* aAddress)
{
    std::lock_guard<std::mutex> lock(gLock);
    aServer->iHandlers.remove_if([&](const RequestHandler& aKept)
    {
        return aKept.iAddress.c_str() == aHandler || (aAddress && aKept.iAddress == aAddress);
    });
}

EXPORT char16_t* HTTPRequest_GetMethod(HTTPRequest* aRequest)
{
    return Bstr(aRequest->iMethod);
}

EXPORT char16_t* HTTPRequest_GetURI(HTTPRequest* aRequest)
{
    return Bstr(aRequest->iURI);
}

/// <summary>
/// Copies as much of the body as aOutputBuffer holds and returns the body's length.
/// </summary>
EXPORT int32_t HTTPRequest_GetBody(HTTPRequest* aRequest, char* aOutputBuffer, int32_t aBufferLength)
{
    if (aOutputBuffer)
    {
        memcpy(aOutputBuffer, aRequest->iBody.data(), std::min<size_t>(aBufferLength, aRequest->iBody.size()));
    }
    return int32_t(aRequest->iBody.size());
}

EXPORT bool HTTPRequest_IsShortRequest(HTTPRequest* aRequest)
{
    return aRequest->iBody.empty();
}

EXPORT void CompleteHTTPRequest(int aCompletableId, int aHTTPCode, const char* aData, int aDataLength,
    const char* aContentType, const char*)
{
    Complete(aCompletableId, { aHTTPCode, aData ? std::string(aData, aDataLength) : std::string(), aContentType ? aContentType : "" });
}

EXPORT OutputStream* CompleteHTTPRequestDelayed(int aCompletableId, int aHTTPCode, const char*)
{
    OutputStream* stream = new OutputStream();
    Complete(aCompletableId, { aHTTPCode, std::string(), std::string(), stream });
    return stream;
}

EXPORT void ProgressHTTPRequest(int, int, int, const char16_t*) {}

EXPORT void OutputStream_Write(OutputStream* aStream, const char* aBytes, int aOffset, int aBytesLength)
{
    std::lock_guard<std::mutex> lock(gLock);
    aStream->iBuffer.append(aBytes + aOffset, aBytesLength);
    gChanged.notify_all();
}

EXPORT void OutputStream_Flush(OutputStream*)
{
    gChanged.notify_all();
}

EXPORT void OutputStream_Close(OutputStream* aStream)
{
    {
        std::lock_guard<std::mutex> lock(gLock);
        aStream->iClosed = true;
        gChanged.notify_all();
    }
    ReleaseStream(aStream);
}

// ---- Config ----

static std::map<std::string, std::string> gConfig;

/// <summary>
/// A handle on the one shared config.
/// </summary>
struct Config
{
    std::map<std::string, std::string>& iProperties;
};

EXPORT void Config_Initialize(const char16_t* aConfigFile)
{
    std::ifstream file(ToUtf8(aConfigFile));
    std::lock_guard<std::mutex> lock(gLock);
    gConfig.clear();
    for (std::string line; std::getline(file, line);)
    {
        line.erase(line.find_last_not_of("\r") + 1);
        size_t equals = line.find('=');
        if (equals != std::string::npos)
        {
            gConfig[line.substr(0, equals)] = line.substr(equals + 1);
        }
    }
}

EXPORT Config* Config_Create()
{
    return new Config { gConfig };
}

EXPORT void Config_Delete(Config* aConfig)
{
    delete aConfig;
}

static std::string GetProperty(Config* aConfig, const std::string& aProperty)
{
    std::lock_guard<std::mutex> lock(gLock);
    auto found = aConfig->iProperties.find(aProperty);
    return found == aConfig->iProperties.end() ? std::string() : found->second;
}

EXPORT char16_t* Config_GetProperty(Config* aConfig, const char16_t* aProperty)
{
    return Bstr(GetProperty(aConfig, ToUtf8(aProperty)));
}

EXPORT bool Config_GetBoolProperty(Config* aConfig, const char* aProperty, bool aDefaultValue)
{
    std::string value = GetProperty(aConfig, aProperty);
    return value == "true" || value == "1" ? true : value == "false" || value == "0" ? false : aDefaultValue;
}

EXPORT bool Config_SetProperty(Config* aConfig, const char16_t* aProperty, const char16_t* aValue)
{
    std::lock_guard<std::mutex> lock(gLock);
    aConfig->iProperties[ToUtf8(aProperty)] = ToUtf8(aValue);
    return true;
}

EXPORT char16_t* Config_GetSetting(Config*, int)
{
    return Bstr(std::string());
}

// ---- IFCUserData ----

/// <summary>
/// IFC user data is not rebuilt: it holds no sets, and every IFC call answers empty, 0 or false.
/// </summary>
struct IFCUserData
{
};

EXPORT IFCUserData* IFCUserData_Create()
{
    return new IFCUserData();
}

EXPORT void IFCUserData_Delete(IFCUserData* aIFC)
{
    delete aIFC;
}

EXPORT char16_t* IFCUserData_ToJSON(IFCUserData* aIFC)
{
    return Bstr(std::string(aIFC ? "{}" : ""));
}

#define IFC_ANSWER(aType, aAnswer, aName, ...) EXPORT aType aName(__VA_ARGS__) { return aAnswer; }
#define IFC_EMPTY_TEXT(aName, ...) EXPORT char16_t* aName(__VA_ARGS__) { return Bstr(std::string()); }
#define IFC_DELETE(aName) EXPORT void aName(void*) {}

IFC_ANSWER(bool, false, IFCUserData_HasProperty, IFCUserData*, const char16_t*, const char16_t*)
IFC_ANSWER(void*, nullptr, IFCUserData_GetPropertySetByName, IFCUserData*, const char16_t*)
IFC_ANSWER(void*, nullptr, IFCUserData_GetPropertySet, IFCUserData*, int)
IFC_ANSWER(int, 0, IFCUserData_GetPropertySetsCount, IFCUserData*)

IFC_DELETE(IFCUserDataPropertySet_Delete)
IFC_EMPTY_TEXT(IFCUserDataPropertySet_ToJSON, void*)
IFC_EMPTY_TEXT(IFCUserDataPropertySet_GetName, void*)
IFC_EMPTY_TEXT(IFCUserDataPropertySet_GetDisplayName, void*)
IFC_ANSWER(bool, false, IFCUserDataPropertySet_IsApplicableOnEntity, void*, const char16_t*)
IFC_ANSWER(bool, false, IFCUserDataPropertySet_HasProperty, void*, const char16_t*)
IFC_ANSWER(void*, nullptr, IFCUserDataPropertySet_GetPropertyByName, void*, const char16_t*)
IFC_ANSWER(void*, nullptr, IFCUserDataPropertySet_GetProperty, void*, int)
IFC_ANSWER(int, 0, IFCUserDataPropertySet_GetPropertiesCount, void*)

IFC_DELETE(IFCUserDataProperty_Delete)
IFC_EMPTY_TEXT(IFCUserDataProperty_ToJSON, void*)
IFC_EMPTY_TEXT(IFCUserDataProperty_GetName, void*)
IFC_EMPTY_TEXT(IFCUserDataProperty_GetDisplayName, void*)
IFC_EMPTY_TEXT(IFCUserDataProperty_GetDescription, void*)
IFC_ANSWER(int, 0, IFCUserDataProperty_GetTypeEnum, void*)
IFC_EMPTY_TEXT(IFCUserDataProperty_GetValueAsString, void*)
IFC_EMPTY_TEXT(IFCUserDataProperty_GetValueAsDisplayString, void*)
IFC_ANSWER(void*, nullptr, IFCUserDataProperty_GetValueType, void*, int)
IFC_ANSWER(void*, nullptr, IFCUserDataProperty_GetValue, void*, int, int)
IFC_ANSWER(int, 0, IFCUserDataProperty_GetValuesCount, void*)
IFC_ANSWER(bool, false, IFCUserDataProperty_IsCustom, void*)
IFC_ANSWER(bool, false, IFCUserDataProperty_SetPropertyType, void*, int)

IFC_DELETE(IFCUserDataValue_Delete)
IFC_EMPTY_TEXT(IFCUserDataValue_ToJSON, void*)
IFC_EMPTY_TEXT(IFCUserDataValue_GetAsString, void*)
IFC_EMPTY_TEXT(IFCUserDataValue_GetAsDisplayString, void*)
IFC_EMPTY_TEXT(IFCUserDataValue_GetDefinition, void*)
IFC_ANSWER(double, 0.0, IFCUserDataValue_GetAsReal, void*)
IFC_ANSWER(int64_t, 0, IFCUserDataValue_GetAsInt, void*)
IFC_ANSWER(bool, false, IFCUserDataValue_GetAsBool, void*)
IFC_ANSWER(int, 0, IFCUserDataValue_GetAsLogical, void*)
IFC_ANSWER(bool, false, IFCUserDataValue_IsReferenced, void*)
IFC_ANSWER(void*, nullptr, IFCUserDataValue_GetDataType, void*)
IFC_ANSWER(void*, nullptr, IFCUserDataValue_GetSubValue, void*, int)
IFC_ANSWER(bool, false, IFCUserDataValue_SetDoubleValue, void*, double)
IFC_ANSWER(bool, false, IFCUserDataValue_SetIntValue, void*, int64_t)
IFC_ANSWER(bool, false, IFCUserDataValue_SetBoolValue, void*, bool)
IFC_ANSWER(bool, false, IFCUserDataValue_SetLogicalValue, void*, int)
IFC_ANSWER(bool, false, IFCUserDataValue_SetValue, void*, const char16_t*)

IFC_DELETE(IFCUserDataValueType_Delete)
IFC_EMPTY_TEXT(IFCUserDataValueType_ToJSON, void*)
IFC_EMPTY_TEXT(IFCUserDataValueType_GetIfcType, void*)
IFC_ANSWER(int, 0, IFCUserDataValueType_GetPrimitiveTypeEnum, void*)
IFC_EMPTY_TEXT(IFCUserDataValueType_GetDisplayName, void*)
IFC_EMPTY_TEXT(IFCUserDataValueType_GetDefinition, void*)
IFC_EMPTY_TEXT(IFCUserDataValueType_GetUnitName, void*)
IFC_EMPTY_TEXT(IFCUserDataValueType_GetUnit, void*)
IFC_ANSWER(bool, false, IFCUserDataValueType_IsDerived, void*)
IFC_ANSWER(bool, false, IFCUserDataValueType_HasBaseType, void*)
IFC_ANSWER(void*, nullptr, IFCUserDataValueType_GetBaseType, void*)
IFC_ANSWER(int, 0, IFCUserDataValueType_GetComplexComponentsCount, void*)
IFC_ANSWER(bool, false, IFCUserDataValueType_SetType, void*, const char16_t*, const char16_t*)

// ---- SolveriaUserData ----

/// <summary>
/// One XML document: &lt;UserData&gt; holds &lt;Properties&gt;, &lt;PropertySets&gt; with its named
/// &lt;PropertySet&gt;s, and the named &lt;Data&gt;. Each of these holds unique properties, one element
/// with text each. Every handle into a user data is one of its elements and stays owned by it.
/// </summary>
struct SolveriaUserData
{
    TiXmlDocument iDocument;
    std::string iLastParseError;
    IFCUserData iIfcProperties;
};

static const char* Text(const TiXmlElement* aElement)
{
    return aElement->GetText() ? aElement->GetText() : "";
}

static bool HasName(const TiXmlElement* aElement, const std::string& aName)
{
    return aElement->Attribute("name") && aName == aElement->Attribute("name");
}

static TiXmlElement* FindChild(TiXmlElement* aParent, const char* aTag, const char* aName)
{
    TiXmlElement* child = aParent ? aParent->FirstChildElement(aTag) : nullptr;
    while (child && aName && !HasName(child, aName))
    {
        child = child->NextSiblingElement(aTag);
    }
    return child;
}

/// <summary>
/// Finds the child, or makes it on first use.
/// </summary>
static TiXmlElement* Child(TiXmlElement* aParent, const char* aTag, const char* aName = nullptr)
{
    TiXmlElement* child = FindChild(aParent, aTag, aName);
    if (!child)
    {
        child = new TiXmlElement(aTag);
        if (aName)
        {
            child->SetAttribute("name", aName);
        }
        aParent->LinkEndChild(child);
    }
    return child;
}

static TiXmlElement* Part(SolveriaUserData* aUserData, const char* aTag, const char* aName = nullptr)
{
    if (!aUserData->iDocument.RootElement())
    {
        aUserData->iDocument.LinkEndChild(new TiXmlElement("UserData"));
    }
    return Child(aUserData->iDocument.RootElement(), aTag, aName);
}

static bool SetUniqueProperty(TiXmlElement* aProperties, const char* aPropertyName, const std::string& aValue, bool aCData)
{
    TiXmlElement* property = Child(aProperties, aPropertyName);
    property->Clear();
    TiXmlText* text = new TiXmlText(aValue);
    text->SetCDATA(aCData);
    property->LinkEndChild(text);
    return true;
}

static cJSON* PropertiesToJson(const TiXmlElement* aProperties)
{
    cJSON* json = cJSON_CreateObject();
    for (const TiXmlElement* property = aProperties->FirstChildElement(); property; property = property->NextSiblingElement())
    {
        cJSON_AddStringToObject(json, property->Value(), Text(property));
    }
    return json;
}

static void PropertiesFromJson(TiXmlElement* aProperties, const cJSON* aJson)
{
    for (const cJSON* property = aJson->child; property; property = property->next)
    {
        if (cJSON_IsString(property))
        {
            SetUniqueProperty(aProperties, property->string, property->valuestring, false);
        }
    }
}

static char16_t* JsonBstr(cJSON* aJson)
{
    char* text = cJSON_PrintUnformatted(aJson);
    char16_t* result = Bstr(std::string(text));
    cJSON_free(text);
    cJSON_Delete(aJson);
    return result;
}

EXPORT SolveriaUserData* SolveriaUserData_Create()
{
    return new SolveriaUserData();
}

EXPORT void SolveriaUserData_Delete(SolveriaUserData* aUserData)
{
    delete aUserData;
}

/// <summary>
/// Returns 0, or TinyXML's error id; the user data stays as it was on an error.
/// </summary>
EXPORT int SolveriaUserData_ReadFromMemory(SolveriaUserData* aUserData, const char* aData, int aDataLength)
{
    TiXmlDocument document;
    document.Parse(std::string(aData, aDataLength).c_str(), nullptr, TIXML_ENCODING_UTF8);
    aUserData->iLastParseError = document.Error() ? document.ErrorDesc() : "";
    if (!document.Error())
    {
        aUserData->iDocument = document;
    }
    return document.ErrorId();
}

EXPORT char* SolveriaUserData_GetLastParseErrorMsg(SolveriaUserData* aUserData)
{
    return strdup(aUserData->iLastParseError.c_str());
}

/// <summary>
/// Prints as much of the document as aOutputBuffer holds and returns the document's full length.
/// </summary>
EXPORT int32_t SolveriaUserData_Serialize(SolveriaUserData* aUserData, char* aOutputBuffer, int32_t aBufferLength)
{
    TiXmlPrinter printer;
    aUserData->iDocument.Accept(&printer);
    if (aOutputBuffer)
    {
        memcpy(aOutputBuffer, printer.CStr(), std::min<size_t>(aBufferLength, printer.Size()));
    }
    return int32_t(printer.Size());
}

EXPORT bool SolveriaUserData_IsDefault(SolveriaUserData* aUserData)
{
    return aUserData->iDocument.NoChildren();
}

EXPORT void SolveriaUserData_MakeDefault(SolveriaUserData* aUserData)
{
    aUserData->iDocument.Clear();
}

EXPORT TiXmlElement* SolveriaUserData_GetProperties(SolveriaUserData* aUserData)
{
    return Part(aUserData, "Properties");
}

EXPORT IFCUserData* SolveriaUserData_GetIfcProperties(SolveriaUserData* aUserData)
{
    return &aUserData->iIfcProperties;
}

EXPORT TiXmlElement* SolveriaUserData_GetPropertySets(SolveriaUserData* aUserData)
{
    return Part(aUserData, "PropertySets");
}

EXPORT bool SolveriaUserData_HasData(SolveriaUserData* aUserData, const char* aDataName)
{
    return FindChild(aUserData->iDocument.RootElement(), "Data", aDataName) != nullptr;
}

EXPORT TiXmlElement* SolveriaUserData_GetData(SolveriaUserData* aUserData, const char* aDataName)
{
    return Part(aUserData, "Data", aDataName);
}

EXPORT void SolveriaUserData_ClearData(SolveriaUserData* aUserData, const char* aDataName)
{
    TiXmlElement* data = FindChild(aUserData->iDocument.RootElement(), "Data", aDataName);
    if (data)
    {
        aUserData->iDocument.RootElement()->RemoveChild(data);
    }
}

/// <summary>
/// {"Properties": {…}, "PropertySets": {"set name": {…}}, "data name": {…}}
/// </summary>
EXPORT char16_t* SolveriaUserData_ToJson(SolveriaUserData* aUserData)
{
    cJSON* json = cJSON_CreateObject();
    TiXmlElement* root = aUserData->iDocument.RootElement();
    for (TiXmlElement* part = root ? root->FirstChildElement() : nullptr; part; part = part->NextSiblingElement())
    {
        std::string tag = part->Value();
        if (tag == "PropertySets")
        {
            cJSON* sets = cJSON_AddObjectToObject(json, "PropertySets");
            for (TiXmlElement* set = part->FirstChildElement("PropertySet"); set; set = set->NextSiblingElement("PropertySet"))
            {
                cJSON_AddItemToObject(sets, set->Attribute("name") ? set->Attribute("name") : "", PropertiesToJson(set));
            }
        }
        else
        {
            const char* name = tag == "Data" ? part->Attribute("name") : part->Value();
            cJSON_AddItemToObject(json, name ? name : "", PropertiesToJson(part));
        }
    }
    return JsonBstr(json);
}

EXPORT void SolveriaUserData_FromJson(SolveriaUserData* aUserData, const char16_t* aJson)
{
    aUserData->iDocument.Clear();
    cJSON* json = cJSON_Parse(ToUtf8(aJson).c_str());
    for (const cJSON* part = json ? json->child : nullptr; part; part = part->next)
    {
        std::string name = part->string;
        if (name == "PropertySets")
        {
            TiXmlElement* sets = Part(aUserData, "PropertySets");
            for (const cJSON* set = part->child; set; set = set->next)
            {
                PropertiesFromJson(Child(sets, "PropertySet", set->string), set);
            }
        }
        else
        {
            PropertiesFromJson(name == "Properties" ? Part(aUserData, "Properties") : Part(aUserData, "Data", name.c_str()), part);
        }
    }
    cJSON_Delete(json);
}

// ---- SolveriaXMLProperties ----

EXPORT void SolveriaXMLProperties_Delete(TiXmlElement*) {}

EXPORT bool SolveriaXMLProperties_IsEmpty(TiXmlElement* aProperties)
{
    return !aProperties->FirstChildElement();
}

EXPORT void SolveriaXMLProperties_Clear(TiXmlElement* aProperties)
{
    aProperties->Clear();
}

EXPORT char16_t* SolveriaXMLProperties_GetUniquePropertyValueOrDefault(TiXmlElement* aProperties, const char* aPropertyName,
    const char16_t* aDefaultValue)
{
    TiXmlElement* property = aProperties->FirstChildElement(aPropertyName);
    return property ? Bstr(std::string(Text(property))) : Bstr(std::u16string(aDefaultValue ? aDefaultValue : u""));
}

EXPORT char16_t* SolveriaXMLProperties_GetUniquePropertyValue(TiXmlElement* aProperties, const char* aPropertyName)
{
    return SolveriaXMLProperties_GetUniquePropertyValueOrDefault(aProperties, aPropertyName, nullptr);
}

EXPORT bool SolveriaXMLProperties_HasUniquePropertyValue(TiXmlElement* aProperties, const char* aPropertyName)
{
    return aProperties->FirstChildElement(aPropertyName) != nullptr;
}

EXPORT bool SolveriaXMLProperties_SetUniquePropertyValue(TiXmlElement* aProperties, const char* aPropertyName, const char16_t* aValue)
{
    return SetUniqueProperty(aProperties, aPropertyName, ToUtf8(aValue), false);
}

EXPORT bool SolveriaXMLProperties_SetUniquePropertyCDataValue(TiXmlElement* aProperties, const char* aPropertyName,
    const char* aValue, int aValueLength)
{
    return SetUniqueProperty(aProperties, aPropertyName, std::string(aValue, aValueLength), true);
}

EXPORT bool SolveriaXMLProperties_ClearUniqueProperty(TiXmlElement* aProperties, const char* aPropertyName)
{
    TiXmlElement* property = aProperties->FirstChildElement(aPropertyName);
    return property && aProperties->RemoveChild(property);
}

EXPORT char16_t* SolveriaXMLProperties_ToJson(TiXmlElement* aProperties)
{
    return JsonBstr(PropertiesToJson(aProperties));
}

EXPORT TiXmlElement* SolveriaXMLProperties_GetFirstUniqueProperty(TiXmlElement* aProperties)
{
    return aProperties->FirstChildElement();
}

EXPORT TiXmlElement* TiXmlElement_NextSibling(TiXmlElement* aElement)
{
    return aElement->NextSiblingElement();
}

EXPORT char16_t* TiXmlElement_Name(TiXmlElement* aElement)
{
    return Bstr(std::string(aElement->Value()));
}

EXPORT char16_t* TiXmlElement_TextValue(TiXmlElement* aElement)
{
    return Bstr(std::string(Text(aElement)));
}

EXPORT char16_t* TiXmlElement_Attribute(TiXmlElement* aElement, const char16_t* aAttributeName)
{
    const char* value = aElement->Attribute(ToUtf8(aAttributeName).c_str());
    return Bstr(std::string(value ? value : ""));
}

EXPORT TiXmlElement* TiXmlElement_FirstChildElement(TiXmlElement* aElement)
{
    return aElement->FirstChildElement();
}

// ---- SolveriaXMLPropertySets ----

EXPORT void SolveriaXMLPropertySets_Delete(TiXmlElement*) {}

EXPORT TiXmlElement* SolveriaXMLPropertySets_GetFirstSet(TiXmlElement* aSets)
{
    return aSets->FirstChildElement("PropertySet");
}

EXPORT TiXmlElement* SolveriaXMLPropertySets_NextSet(TiXmlElement* aSet)
{
    return aSet->NextSiblingElement("PropertySet");
}

EXPORT TiXmlElement* SolveriaXMLPropertySets_GetSet(TiXmlElement* aSets, const char16_t* aSetName)
{
    return FindChild(aSets, "PropertySet", ToUtf8(aSetName).c_str());
}

EXPORT char16_t* SolveriaXMLPropertySet_GetName(TiXmlElement* aSet)
{
    return TiXmlElement_Attribute(aSet, u"name");
}

// ---- MaterialFileParser ----

struct CMaterialXMLParser
{
    TiXmlDocument iDocument;
};

EXPORT CMaterialXMLParser* CMaterialXMLParser_Create()
{
    return new CMaterialXMLParser();
}

EXPORT void CMaterialXMLParser_Delete(CMaterialXMLParser* aParser)
{
    delete aParser;
}

EXPORT int CMaterialXMLParser_Parse(CMaterialXMLParser* aParser, const char16_t* aFileName)
{
    return aParser->iDocument.LoadFile(ToUtf8(aFileName).c_str()) ? 0 : aParser->iDocument.ErrorId();
}

/// <summary>
/// Reads the element at the slash-separated aPath as the target user data's content.
/// </summary>
EXPORT bool CMaterialXMLParser_GetUserData(CMaterialXMLParser* aParser, const char16_t* aPath, SolveriaUserData* aTarget)
{
    std::string path = ToUtf8(aPath);
    TiXmlNode* element = &aParser->iDocument;
    for (size_t start = 0; element && start <= path.size();)
    {
        size_t end = std::min(path.find('/', start), path.size());
        element = element->FirstChildElement(path.substr(start, end - start));
        start = end + 1;
    }
    if (!element)
    {
        return false;
    }
    aTarget->iDocument.Clear();
    aTarget->iDocument.InsertEndChild(*element);
    return true;
}

// ---- misc ----

EXPORT char* AttributeTypeToString(int aType)
{
    return strdup(std::to_string(aType).c_str());
}

/// <summary>
/// -1 for text that isn't a number.
/// </summary>
EXPORT int AttributeTypeFromString(const char* aType)
{
    char* end = nullptr;
    long type = strtol(aType, &end, 10);
    return end != aType && *end == 0 ? int(type) : -1;
}

/// <summary>
/// These handles come only from the core's calls into C#, which the stand-in doesn't make.
/// </summary>
struct StringVector
{
    std::vector<std::u16string> iItems;
};

struct UndoableOperation
{
    std::u16string iName;
};

EXPORT int StringVector_GetSize(StringVector* aVector)
{
    return int(aVector->iItems.size());
}

EXPORT char16_t* StringVector_Get(StringVector* aVector, int aIndex)
{
    return Bstr(aVector->iItems[aIndex]);
}

EXPORT void StringVector_Append(StringVector* aVector, const char16_t* aValue)
{
    aVector->iItems.push_back(aValue);
}

EXPORT void UndoableOperation_PeformAndDelete(UndoableOperation* aOperation)
{
    delete aOperation;
}

EXPORT char16_t* UndoableOperation_GetName(UndoableOperation* aOperation)
{
    return Bstr(aOperation->iName);
}

