// Shared by the stand-ins in this folder: the COM basics that their objects need (GUID,
// HRESULT codes, reference-counted IUnknown slots, the enumerators' first slots) and the
// one-line call log on stderr.
// Each stand-in defines LIBRARY_NAME, the prefix of its log lines, before including it.
#include <atomic>
#include <cstdarg>
#include <cstdint>
#include <cstdio>
#include <cstring>

typedef int32_t HRESULT;

namespace
{
    const HRESULT S_OK = 0;
    const HRESULT S_FALSE = 1;
    const HRESULT E_NOTIMPL = (HRESULT)0x80004001;
    const HRESULT E_NOINTERFACE = (HRESULT)0x80004002;
    const HRESULT E_FAIL = (HRESULT)0x80004005;
    const HRESULT E_INVALIDARG = (HRESULT)0x80070057;

    struct GUID
    {
        uint32_t Data1;
        uint16_t Data2;
        uint16_t Data3;
        uint8_t Data4[8];
    };

    const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };

    void Log(const char* Format, ...)
    {
        char Line[256];
        int Length = snprintf(Line, sizeof(Line), "%s: ", LIBRARY_NAME);
        va_list Args;
        va_start(Args, Format);
        vsnprintf(Line + Length, sizeof(Line) - Length - 1, Format, Args);
        va_end(Args);
        strcat(Line, "\n");
        fputs(Line, stderr);
    }

    // Gives T the three IUnknown slots; T declares its own methods after them, in the order of
    // its C# interface, so that the vtables match. T is deleted when the last reference goes.
    template <class T> class Object
    {
    public:
        explicit Object(const GUID& Iid) : Iid(Iid), References(1) {}

        virtual HRESULT QueryInterface(const GUID& Requested, void** ppObject)
        {
            if ((memcmp(&Requested, &IID_IUnknown, sizeof(GUID)) != 0) && (memcmp(&Requested, &Iid, sizeof(GUID)) != 0))
            {
                *ppObject = nullptr;
                return E_NOINTERFACE;
            }
            AddRef();
            *ppObject = this;
            return S_OK;
        }

        virtual uint32_t AddRef()
        {
            return ++References;
        }

        virtual uint32_t Release()
        {
            uint32_t Left = --References;
            if (Left == 0) delete static_cast<T*>(this);
            return Left;
        }

    private:
        const GUID& Iid;
        std::atomic<uint32_t> References;
    };

    // The first slots of both enumerators; T declares Next after them and hands its entries
    // out through Fetch.
    template <class T> class Enumerator : public Object<T>
    {
    public:
        Enumerator(const GUID& Iid, uint32_t Version) : Object<T>(Iid), Position(0), Version(Version) {}

        virtual HRESULT CheckVersion(uint32_t Requested)
        {
            Log("CheckVersion %u", Requested);
            return (Requested == Version) ? S_OK : E_FAIL;
        }

        virtual HRESULT Reset()
        {
            Log("Reset");
            Position = 0;
            return S_OK;
        }

    protected:
        uint32_t Position;

        // Hands pItem out as the next entry, or reports the end of the list when it is null.
        template <class Item> HRESULT Fetch(Item* pItem, Item** ppItem, uint32_t* pFetched)
        {
            *ppItem = pItem;
            *pFetched = (pItem != nullptr) ? 1 : 0;
            if (pItem == nullptr) return S_FALSE;
            Position++;
            return S_OK;
        }

    private:
        uint32_t Version;
    };
}
