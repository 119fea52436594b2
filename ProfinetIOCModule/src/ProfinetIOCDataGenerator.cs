/*
 * Polls a native PROFINET wrapper library and publishes what it reads. The constructor registers
 * the alarm callback, initialises the native layer once across all instances, opens a handle for
 * the configured adapter and hardware configuration, records the instance under that handle in a
 * shared static map, and creates one output per input pair. After a fixed five-second pause it
 * starts a background thread that reads each pair's address every period and writes either the
 * bytes or an invalid message to that pair's output. The finalizer closes the handle, removes the
 * map entry and deinitialises the native layer once the instance count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using HarvesterCore;

namespace ProfinetIOCModule
{
    public class ProfinetIOCDataGenerator : DataGenerator
    {
        // external methods declaration
        [DllImport("ProfinetIOCModule/resources/SimpleSyncPncWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern ProfinetIOCStatus pnw_init();

        [DllImport("ProfinetIOCModule/resources/SimpleSyncPncWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern ProfinetIOCStatus pnw_deinit();

        [DllImport("ProfinetIOCModule/resources/SimpleSyncPncWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static unsafe extern ProfinetIOCStatus pnw_open(uint* handle, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] byte[] mac, [MarshalAs(UnmanagedType.LPArray)] char[] hwconfPath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AlarmCallbackDelegate(ProfinetIOCAlarm alarm);

        [DllImport("ProfinetIOCModule/resources/SimpleSyncPncWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void pnw_set_alarm_cbk(AlarmCallbackDelegate alarmCbk, uint stdout);

        [DllImport("ProfinetIOCModule/resources/SimpleSyncPncWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern ProfinetIOCStatus pnw_close(uint handle);

        [DllImport("ProfinetIOCModule/resources/SimpleSyncPncWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern ProfinetIOCStatus pnw_write(uint handle, uint addr, [MarshalAs(UnmanagedType.LPArray)]byte[] outData, uint outDataLen);

        [DllImport("ProfinetIOCModule/resources/SimpleSyncPncWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        private static unsafe extern ProfinetIOCStatus pnw_read(uint handle, uint addr, [MarshalAs(UnmanagedType.LPArray)]byte[] inData, uint inDataLen, uint* readLen);

        // end external methods declaration

        private ProfinetIOCConfig config;
        private uint handle;
        private Thread samplerThread;
        private readonly Dictionary<ProfinetIOCInputPair, SourceModule> inputPairs;
        /// <summary>
        /// Shared by every instance and by the native callback thread, so each access locks on the
        /// map itself.
        /// </summary>
        private static readonly Dictionary<uint, ProfinetIOCDataGenerator> instances = new Dictionary<uint, ProfinetIOCDataGenerator>();
        /// <summary>
        /// Keeping the delegate in a static field keeps it reachable, because the native side holds
        /// only a function pointer that the garbage collector cannot see.
        /// </summary>
        private static readonly AlarmCallbackDelegate alarmCallbackDelegate = StaticAlarmCallback;
        private static int numInstanceInitialized;

        public unsafe ProfinetIOCDataGenerator(string name, int id, ProfinetIOCConfig config, ProfinetIOCInputPair[] ioPairs) : base(name, id)
        {
            this.config = config;

            inputPairs = new Dictionary<ProfinetIOCInputPair, SourceModule>();
           
            // Runs on every construction, before initialisation; a flag of 1 asks the wrapper to
            // echo alarms to standard output.
            pnw_set_alarm_cbk(alarmCallbackDelegate, 1);

            // Only the first instance initialises: with a count of 0 the first generator calls
            // pnw_init and raises the count to 1, and a second one skips straight to 2.
            if (numInstanceInitialized < 1)
            {
                ProfinetIOCStatus initStatus = pnw_init();
                if (initStatus != ProfinetIOCStatus.OK)
                {
                    throw new ProfinetException("PN initialization returned " + initStatus);
                }
            }
            ++numInstanceInitialized;

            ProfinetIOCStatus status;

            // The handle field lives inside a movable heap object, so it is pinned while native
            // code writes to it.
            fixed (uint* ptr = &handle)
            {
                // The appended NUL gives the native side a terminated string.
                status = pnw_open(ptr, config.AdapterMacAddr, (this.config.HwConfigPath + '\0').ToCharArray());
            }

            if (status != ProfinetIOCStatus.OK)
            {
                throw new ProfinetException("PN open returned " + status);
            }
            lock (instances)
            {
                instances.Add(handle, this);
            }

            // Each pair gets its own new output, and the index from addOutput selects the matching
            // SourceModule; because pairs are keyed by reference, adding the same pair object
            // twice throws.
            foreach (ProfinetIOCInputPair pair in ioPairs)
            {
                int outputModuleId = addOutput(pair.OutputModuleName);
                inputPairs.Add(pair, SourceModules[outputModuleId]);
            }

            Thread.Sleep(5000);
            // A background thread does not keep the process alive, which matters because the loop
            // never exits.
            samplerThread = new Thread(GatherData) { IsBackground = true };
            samplerThread.Start();
        }

        ~ProfinetIOCDataGenerator()
        {
            // Runs on the finalizer thread, in no set order relative to other instances.
            ProfinetIOCStatus status = pnw_close(handle);
            // A finalizer must not throw, so a failed close or deinit is reported instead.
            if (status != ProfinetIOCStatus.OK)
            {
                Console.Error.WriteLine("PN close returned " + status);
            }
            lock (instances)
            {
                instances.Remove(handle);
            }

            --numInstanceInitialized;
            if (numInstanceInitialized == 0)
            {
                status = pnw_deinit();
                if (status != ProfinetIOCStatus.OK)
                {
                    Console.Error.WriteLine("PN" + status);
                }
            }
        }

        /// <summary>
        /// Called from native code on its own thread; if no instance matches the alarm's handle,
        /// the lookup yields null and the alarm is ignored.
        /// </summary>
        private static void StaticAlarmCallback(ProfinetIOCAlarm alarm)
        {
            ProfinetIOCDataGenerator instance;
            lock (instances)
            {
                instances.TryGetValue(alarm.Handle, out instance);
            }
            instance?.alarmCallback(alarm);
        }

        private void alarmCallback(ProfinetIOCAlarm alarm)
        {
        }

        
        private unsafe void GatherData()
        {
            while (true)
            {
                foreach (KeyValuePair<ProfinetIOCInputPair, SourceModule> kvp in inputPairs)
                {
                    ProfinetIOCInputPair inputPair = kvp.Key;
                    SourceModule sourceModule = kvp.Value;

                    uint len = 0;
                    // A fresh buffer is allocated on every read, so each message owns its bytes.
                    byte[] buff = new byte[inputPair.DataLength];
                    ProfinetIOCStatus status = pnw_read(handle, inputPair.AddresToRead, buff, inputPair.DataLength, &len);
                    
                    // The bytes are reversed when the device's order differs from the host's:
                    // big-endian 00 01 on a little-endian host becomes 01 00, which BitConverter
                    // later reads as 1.
                    if (config.BigEndian == BitConverter.IsLittleEndian)
                        Array.Reverse(buff);
                    
                    if (status != ProfinetIOCStatus.OK)
                    {
                        // A failed read still produces a message, marked invalid, so consumers see
                        // the gap for that sample.
                        sourceModule.WriteData(DataMessage.GetInvalidMessage(sourceModule.Info, DateTime.Now));
                    }
                    else
                    {
                        var message = new DataMessage(buff, sourceModule.Info, DateTime.Now);
                        sourceModule.WriteData(message);
                    }
                }
                // The sleep follows a full pass, so one cycle lasts Period milliseconds plus the
                // time spent reading.
                Thread.Sleep(config.Period);
            }
        }

        /// <summary>
        /// Registers the global callback for all instances.
        /// </summary>
        /// <param name="alarmCbk">The callback delegate.</param>
        /// <param name="stdout">Output alarm to standard output (bool -&gt; int conversion)?</param>
        private static void PnRegisterGlobalAlarmCbk(AlarmCallbackDelegate alarmCbk, bool stdout)
        {
            // The native flag takes an unsigned integer, so true becomes 1 and false becomes 0.
            uint so = stdout ? 1U : 0U;
            pnw_set_alarm_cbk(alarmCbk, so);
        }
    }
}
