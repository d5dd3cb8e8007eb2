// Stand-in for the modulator card's native driver library (DD_ModulatorLibrary.dll). This
// machine has no card: the stand-in hands out DD_MODULATOR_CARDS cards (default 1) of ten
// channels each, reads the temperatures from DD_TEMPERATURE="front,fpga" (raw, 1/256 degree;
// default 6528,10240), appends what a started channel is sent to the file DD_MODULATOR_OUTPUT
// names, at the pace the channel would have on air, and logs every call but PutData on stderr.
#define LIBRARY_NAME "DD_ModulatorLibrary"
#include "Unknown.h"
#include <chrono>
#include <cstdlib>
#include <thread>

namespace
{
    const GUID IID_IDD_ModulatorChannel = { 0x46224EA3, 0xF6BE, 0x4b3a, { 0xB8, 0x6C, 0x97, 0x02, 0xE9, 0xD7, 0x69, 0x2D } };
    const GUID IID_IDD_ModulatorDevice = { 0xA9E38027, 0xD458, 0x4a5f, { 0xA1, 0x60, 0xFC, 0x10, 0x2E, 0x91, 0xF3, 0x71 } };
    const GUID IID_IDD_ModulatorDeviceEnum = { 0x52E75674, 0x876D, 0x4727, { 0x97, 0x0F, 0x4D, 0xC6, 0x48, 0xDC, 0x1A, 0x7B } };

    class ModulatorChannel final : public Object<ModulatorChannel>
    {
    public:
        ModulatorChannel() : Object(IID_IDD_ModulatorChannel), Started(false), Modulation(0), RateIncrement(0), InputBitrate(0) {}

        virtual HRESULT Start()
        {
            Log("Start");
            Started = true;
            return S_OK;
        }

        virtual HRESULT Stop()
        {
            Log("Stop");
            Started = false;
            return S_OK;
        }

        virtual HRESULT Pause()
        {
            return E_NOTIMPL;
        }

        virtual HRESULT ConfigureBuffers(uint32_t NumBuffers, uint32_t BufferSize)
        {
            Log("ConfigureBuffers %u %u", NumBuffers, BufferSize);
            return S_OK;
        }

        // Sends the bytes on air: appends them to the output file, then waits as long as they
        // take at the channel's bitrate.
        virtual HRESULT PutData(const uint8_t* Data, uint32_t Length)
        {
            if (!Started) return E_FAIL;
            const char* Output = getenv("DD_MODULATOR_OUTPUT");
            if (Output != nullptr)
            {
                FILE* File = fopen(Output, "ab");
                if (File == nullptr) return E_FAIL;
                fwrite(Data, 1, Length, File);
                fclose(File);
            }
            double Bitrate = InputBitrate;
            if (Bitrate == 0) Bitrate = 6900000.0 * 188 / 204 * (Modulation + 4) * (1 - RateIncrement / 16777216.0);
            if (Bitrate > 0) std::this_thread::sleep_for(std::chrono::duration<double>(Length * 8.0 / Bitrate));
            return S_OK;
        }

        virtual HRESULT FreeSpace()
        {
            return E_NOTIMPL;
        }

        virtual HRESULT SetRateIncrement(uint32_t Increment)
        {
            Log("SetRateIncrement %u", Increment);
            RateIncrement = Increment;
            return S_OK;
        }

        virtual HRESULT SetModulation(uint32_t Value)
        {
            Log("SetModulation %u", Value);
            Modulation = Value;
            return S_OK;
        }

        virtual HRESULT SetInputBitrate(uint32_t Bitrate, uint32_t Margin)
        {
            Log("SetInputBitrate %u %u", Bitrate, Margin);
            InputBitrate = Bitrate;
            return S_OK;
        }

        virtual HRESULT EnablePCRAdjust()
        {
            Log("EnablePCRAdjust");
            return S_OK;
        }

    private:
        bool Started;
        uint32_t Modulation;
        uint32_t RateIncrement;
        uint32_t InputBitrate;
    };

    class ModulatorDevice final : public Object<ModulatorDevice>
    {
    public:
        ModulatorDevice() : Object(IID_IDD_ModulatorDevice) {}

        virtual HRESULT GetID()
        {
            return E_NOTIMPL;
        }

        virtual HRESULT GetChannel(uint32_t Channel, ModulatorChannel** ppChannel)
        {
            Log("GetChannel %u", Channel);
            if (Channel > 9)
            {
                *ppChannel = nullptr;
                return E_INVALIDARG;
            }
            *ppChannel = new ModulatorChannel();
            return S_OK;
        }

        virtual HRESULT ReadTemperature(int32_t* Sensor1, int32_t* Sensor2)
        {
            const char* Temperature = getenv("DD_TEMPERATURE");
            *Sensor1 = 6528;
            *Sensor2 = 10240;
            if (Temperature != nullptr) sscanf(Temperature, "%d,%d", Sensor1, Sensor2);
            Log("ReadTemperature %d %d", *Sensor1, *Sensor2);
            return S_OK;
        }

        virtual HRESULT Init(uint32_t Symbolrate, uint32_t Frequency, uint32_t Flags)
        {
            Log("Init %u %u %u", Symbolrate, Frequency, Flags);
            return S_OK;
        }

        virtual HRESULT SetAttenuator(uint32_t Value)
        {
            Log("SetAttenuator %u", Value);
            return S_OK;
        }
    };

    class ModulatorDeviceEnum final : public Enumerator<ModulatorDeviceEnum>
    {
    public:
        ModulatorDeviceEnum() : Enumerator(IID_IDD_ModulatorDeviceEnum, 18) {}

        virtual HRESULT Next(uint32_t Count, ModulatorDevice** ppDevice, uint32_t* pFetched)
        {
            Log("Next %u", Count);
            const char* Cards = getenv("DD_MODULATOR_CARDS");
            bool More = Position < ((Cards != nullptr) ? strtoul(Cards, nullptr, 10) : 1);
            return Fetch(More ? new ModulatorDevice() : nullptr, ppDevice, pFetched);
        }
    };
}

extern "C" int CreateModulatorDeviceEnum(void** ppEnum)
{
    Log("CreateModulatorDeviceEnum");
    *ppEnum = new ModulatorDeviceEnum();
    return S_OK;
}
