// Stand-in for the satellite receiver's native library (DD_DVBLibrary.dll). This machine has
// no receiver: the stand-in hands out one receiver for each tuner type in DD_RECEIVER_TUNERS
// (comma separated, default 3). Once tuned to a DVB-S transponder it delivers the file that
// DD_RECEIVER_INPUT names as the transport stream, once, and reports the transponder's rate
// (QPSK, code rate 3/4). Every call but GetTSData is logged on stderr.
#define LIBRARY_NAME "DD_DVBLibrary"
#include "Unknown.h"
#include <chrono>
#include <cstdlib>
#include <thread>

namespace
{
    const GUID IID_IDD_Receiver = { 0x55C88EE2, 0xDBFC, 0x4a4a, { 0xBB, 0x9E, 0xD1, 0xBF, 0xC8, 0xDF, 0x00, 0x82 } };
    const GUID IID_IDD_ReceiverEnum = { 0x69506A86, 0x4556, 0x40b3, { 0x97, 0xEE, 0x84, 0x30, 0xE4, 0x33, 0x8B, 0x1C } };

    // The members the program does not call keep their slots and return E_NOTIMPL.
    class Receiver final : public Object<Receiver>
    {
    public:
        explicit Receiver(uint32_t TunerType) : Object(IID_IDD_Receiver), TunerType(TunerType), Symbolrate(0), Input(nullptr) {}

        ~Receiver()
        {
            if (Input != nullptr) fclose(Input);
        }

        virtual HRESULT GetDisplayName() { return E_NOTIMPL; }
        virtual HRESULT GetFriendlyName() { return E_NOTIMPL; }
        virtual HRESULT SetOption() { return E_NOTIMPL; }

        virtual HRESULT Init()
        {
            Log("Init");
            return S_OK;
        }

        virtual HRESULT Destroy() { return E_NOTIMPL; }

        virtual HRESULT GetTunerType(uint32_t* pTunerType)
        {
            Log("GetTunerType %u", TunerType);
            *pTunerType = TunerType;
            return S_OK;
        }

        virtual HRESULT Run()
        {
            Log("Run");
            return S_OK;
        }

        virtual HRESULT Stop() { return E_NOTIMPL; }
        virtual HRESULT DVBT_TuneRequest() { return E_NOTIMPL; }
        virtual HRESULT DVBC_TuneRequest() { return E_NOTIMPL; }

        virtual HRESULT DVBS_TuneRequest(int64_t Frequency, int32_t Symbolrate, int32_t Polarisation, int32_t Source)
        {
            Log("DVBS_TuneRequest %lld %d %d %d", (long long)Frequency, Symbolrate, Polarisation, Source);
            this->Symbolrate = Symbolrate;
            const char* Path = getenv("DD_RECEIVER_INPUT");
            if (Input != nullptr) fclose(Input);
            Input = (Path != nullptr) ? fopen(Path, "rb") : nullptr;
            return S_OK;
        }

        virtual HRESULT DVBS_LNBParameter() { return E_NOTIMPL; }
        virtual HRESULT DVBS_SendDiSEqC() { return E_NOTIMPL; }
        virtual HRESULT GetLockStatus() { return E_NOTIMPL; }
        virtual HRESULT GetSignalQuality() { return E_NOTIMPL; }

        // Hands on the next bytes of the input; at its end, waits Timeout ms for nothing.
        virtual HRESULT GetTSData(uint8_t* Buffer, uint32_t BufferSize, uint32_t Timeout, uint32_t* ReturnedLength)
        {
            *ReturnedLength = (Input != nullptr) ? fread(Buffer, 1, BufferSize, Input) : 0;
            if (*ReturnedLength > 0) return S_OK;
            std::this_thread::sleep_for(std::chrono::milliseconds(Timeout));
            return S_FALSE;
        }

        virtual HRESULT GetNumCommonInterfaces() { return E_NOTIMPL; }
        virtual HRESULT GetCommonInterface() { return E_NOTIMPL; }
        virtual HRESULT GetIQValues() { return E_NOTIMPL; }
        virtual HRESULT GetSignalToNoise() { return E_NOTIMPL; }
        virtual HRESULT GetBitErrorRate() { return E_NOTIMPL; }

        // No signal (0) until tuned with an input; then symbol rate x 2 bits x 3/4 x 188/204.
        virtual HRESULT GetBitrate(uint32_t* Bitrate)
        {
            *Bitrate = (Input != nullptr) ? (uint32_t)((uint64_t)Symbolrate * 2 * 3 * 188 / (4 * 204)) : 0;
            Log("GetBitrate %u", *Bitrate);
            return S_OK;
        }

    private:
        uint32_t TunerType;
        int32_t Symbolrate;
        FILE* Input;
    };

    class ReceiverEnum final : public Enumerator<ReceiverEnum>
    {
    public:
        ReceiverEnum() : Enumerator(IID_IDD_ReceiverEnum, 4) {}

        virtual HRESULT Next(uint32_t Count, Receiver** ppReceiver, uint32_t* pFetched)
        {
            Log("Next %u", Count);
            const char* Tuners = getenv("DD_RECEIVER_TUNERS");
            if (Tuners == nullptr) Tuners = "3";
            for (uint32_t i = 0; (i < Position) && (Tuners != nullptr); i++)
            {
                Tuners = strchr(Tuners, ',');
                if (Tuners != nullptr) Tuners++;
            }
            return Fetch((Tuners != nullptr) ? new Receiver(strtoul(Tuners, nullptr, 10)) : nullptr, ppReceiver, pFetched);
        }
    };
}

extern "C" int CreateReceiverEnum(void** ppEnum)
{
    Log("CreateReceiverEnum");
    *ppEnum = new ReceiverEnum();
    return S_OK;
}
