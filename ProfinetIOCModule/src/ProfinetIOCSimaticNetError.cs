namespace ProfinetIOCModule
{
    public enum ProfinetIOCSimaticNetError : uint
    {
        PNIO_OK = 0,	// no error
        PNIO_WARN_IRT_INCONSISTENT = 0x10,
        PNIO_WARN_NO_SUBMODULES = 0x11,
        PNIO_WARN_LOCAL_STATE_BAD = 0x12,

        PNIO_ERR_PRM_HND = 0x101,         /* invalid component handle */
        PNIO_ERR_PRM_BUF = 0x102,         /* invalid buffer pointer */
        PNIO_ERR_PRM_LEN = 0x103,         /* invalid data length */
        PNIO_ERR_PRM_ADD = 0x104,         /* invalid address (range / alignment) */
        PNIO_ERR_PRM_RSTATE = 0x105,      /* invalid requested state */
        PNIO_ERR_PRM_CALLBACK = 0x106,    /* invalid call back  */
        PNIO_ERR_PRM_TYPE = 0x107,        /* invalid type */
        PNIO_ERR_PRM_EXT_PAR = 0x108,     /* invalid extended parameters */
        PNIO_ERR_PRM_IO_TYPE = 0x109,     /* invalid IO-Type */
        PNIO_ERR_PRM_CP_ID = 0x10A,       /* invalid CP id  */
        PNIO_ERR_PRM_LOC_STATE = 0x10B,   /* invalid local state */
        PNIO_ERR_PRM_REC_INDEX = 0x10C,   /* invalid record index */
        PNIO_ERR_PRM_TIMEOUT = 0x10D,     /* invalid Timeout */
        PNIO_ERR_PRM_DEV_ANNOTATION = 0x10E,     /* invalid Device Annotation */
        PNIO_ERR_PRM_DEV_STATE = 0x10F,     /* invalid Device State */
        PNIO_ERR_PRM_PCBF = 0x110,         /* invalid parameter in PCBF */
        PNIO_ERR_PRM_MAX_AR_VALUE = 0x111,  /* invalid value for AR max CB */
        PNIO_ERR_PRM_ACCESS_TYPE = 0x112,   /* invalid value for Access Type */
        PNIO_ERR_PRM_POINTER = 0x113,		   /* invalid value for pointer */
        PNIO_ERR_PRM_INVALIDARG = 0x114,		/* invalid value for argument */
        PNIO_ERR_PRM_MEASURE_NUMBER = 0x115,
        PNIO_ERR_PRM_CYCLE_OFFSET = 0x116,
        PNIO_ERR_PRM_ROUTER_ADD = 0x117,
        PNIO_ERR_WRONG_HND = 0x201,     /* unknown component handle */
        PNIO_ERR_MAX_REACHED = 0x202,	/* internal hnd table reaches it's maximum */
        PNIO_ERR_CREATE_INSTANCE = 0x203, /* cannot create instance of component */
        PNIO_ERR_MODE_VALUE = 0x204,    /* invalid device state for requested operation */
        PNIO_ERR_OPFAULT_NOT_REG = 0x205,  /* op-fault call back not registered */
        PNIO_ERR_NEWCYCLE_SEQUENCE_REG = 0x206, /* register new cycle sequence */
        PNIO_ERR_NETWORK_PROT_NOT_AVAILABLE = 0x207, /* protocol not available for sending data */
        PNIO_ERR_RETRY = 0x208,

        PNIO_ERR_NO_CONNECTION = 0x301,   /* no connection to line */
        PNIO_ERR_OS_RES = 0x302,          /* not enough OS resources */
        PNIO_ERR_ALREADY_DONE = 0x303,    /* request no need be executed */
        PNIO_ERR_ALLREADY_DONE = 0x303,

        PNIO_ERR_NO_CONFIG = 0x304,    /* There is no configuration to activate. */
        PNIO_ERR_SET_MODE_NOT_ALLOWED = 0x305,    /* Changing of the operation mode is not allowed, while there are configured device connections. */
        PNIO_ERR_DEV_ACT_NOT_ALLOWED = 0x306,    /* Activation of a device is not allowed, while it is still active. */
        PNIO_ERR_NO_LIC_SERVER = 0x307,    /* No license server is running on the configured target system. */

        PNIO_ERR_VALUE_LEN = 0x308,   /* returned value: data too long */
        PNIO_ERR_SEQUENCE = 0x309,    /* call sequence violation */
        PNIO_ERR_INVALID_CONFIG = 0x30A,    /* configuration data not valid for this module */
        PNIO_ERR_UNKNOWN_ADDR = 0x30B,    /* ioctl address unknown in this context */
        PNIO_ERR_NO_RESOURCE = 0x30C,
        PNIO_ERR_CONFIG_IN_UPDATE = 0x30D,
        PNIO_ERR_NO_FW_COMMUNICATION = 0x30E,   /* no communication with firmware */
        PNIO_ERR_STARTOP_NOT_REGISTERED = 0x30F, /* start operate call back not registered */
        PNIO_ERR_OWNED = 0x310,                  /* AP is already registered in the stack */
        PNIO_ERR_START_THREAD_FAILED = 0x311,  /* Start thread failed */
        PNIO_ERR_START_RT_THREAD_FAILED = 0x312,  /* Start thread failed */
        PNIO_ERR_DRIVER_IOCTL_FAILED = 0x313,	/* IOCTL with Driver failed */
        PNIO_ERR_AFTER_EXCEPTION = 0x314,	/* Stack-Component/Task with exception */
        PNIO_ERR_NO_CYCLE_INFO_DATA = 0x315,	/* no cycle info data available */
        PNIO_ERR_SESSION = 0x316,	/* session id not available or no write access */
        PNIO_ERR_ALARM_DATA_FORMAT = 0x317,	/* error in alarm data format */
        PNIO_ERR_ABORT    = 0x318, /* callback should abort an service */
        PNIO_ERR_CORRUPTED_DATA = 0x319,	/* corrupted data */
        PNIO_ERR_FLASH_ACCESS = 0x31A,	/* could not access to the PCC flash memory */
        PNIO_ERR_WRONG_RQB_LEN = 0x31B,// number of valid bytes to be transfered doesn't match RQB length field
        PNIO_ERR_NO_RESET_VERIFICATION = 0x31C, // The next power cycle is mandatory
        PNIO_ERR_START_ASYNCBUF_THREAD_FAILED = 0x31D, // AsyncBuffer thread creation failed
        PNIO_ERR_PPA_HOST_ATTACH_FAILED = 0x31E, // TCIP modue failed to find PPA component
		PNIO_ERR_NO_CALLBACK_REGISTERED = 0x31F,		// Necessary callback not registered
		PNIO_ERR_INTERNAL = 0x3ff  /* internal error */
    }
}
