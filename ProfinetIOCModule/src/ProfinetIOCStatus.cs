namespace ProfinetIOCModule
{
    public enum ProfinetIOCStatus
    {
        OK = 1,                 // no error
        HWCONFIG_ERR = -1,      // hwconfig error (invalid file or missing directory)
        ADAPTER_NOT_FOUND = -2, // ethernet adapter not found
        CANT_STARTUP = -3,      // can't init PND
        CANT_OPEN = -4,         // can't init device
        CANT_REGISTER_CBK = -5, // can't register alarm callback
        CANT_SET_OPERATE = -6,  // can't set the device to operational mode
        CANT_SET_OFFLINE = -7,  // can't set the device to non-operational mode
        CANT_CLOSE = -8,        // can't close device
        CANT_SHUTDOWN = -9,     // can't shut down PND
        CANT_WRITE = -10,       // can't send data readout to device
        CANT_READ = -11,        // can't read data from device
        CANT_INIT = -12         // can't initialize PN interface
    }
}
