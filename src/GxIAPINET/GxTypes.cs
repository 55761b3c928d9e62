/*
 * Declares the shapes shared with the native camera library: status, pixel-format, device-class,
 * access and transport enumerations; sequential structs mirroring native records for device and
 * interface enumeration, frames and feature values; explicit-layout unions where one record is
 * read through whichever transport view fits a type tag; and callback delegate types. ByValArray
 * and ByValTStr SizeConst values fix the inline native size of each array or string, so changing
 * any count shifts the offset of every later field. Where a SizeConst uses a BYTE_ constant on a
 * UInt32 array, it counts elements, not bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace GxIAPINET
{
    /// <summary>
    /// 日志类型枚举(enum)
    /// </summary>
    public enum GX_LOG_TYPE_LIST
    {
        /// <summary>
        /// Each level sits in its own hexadecimal digit, so the values are distinct bits and an OR
        /// of several stays decodable. For example, ERROR | WARN = 0x10 | 0x100 = 0x110, and OFF is
        /// the empty set 0.
        /// </summary>
        GX_LOG_TYPE_OFF = 0x00000000,/// 关闭
        GX_LOG_TYPE_FATAL = 0x00000001,/// 致命错误级别
        GX_LOG_TYPE_ERROR = 0x00000010,/// 错误级别
        GX_LOG_TYPE_WARN = 0x00000100,/// 警告级别
        GX_LOG_TYPE_INFO = 0x00001000,/// 信息级别
        GX_LOG_TYPE_DEBUG = 0x00010000,/// 调试级别
        GX_LOG_TYPE_TRACE = 0x00100000,/// 跟踪级别
    }

    /// <summary>
    /// 字符串信息长度信息结构体
    /// </summary>
    internal struct GX_INFO_LENGTH
    {
        /// <summary>
        /// These are const rather than static fields because attribute arguments such as SizeConst
        /// accept only compile-time constants.
        /// </summary>
        public const int BYTE_16 = 16;
        public const int BYTE_64 = 64;
        public const int BYTE_128 = 128;
        public const int BYTE_256 = 256;
    }

    /// <summary>
    /// 全称设备信息结构体
    /// </summary>
    internal struct GX_FULL_DEVICE_INFO
    {
        /// <summary>
        /// The int argument is ignored. It exists only so the struct can have a constructor that
        /// pre-allocates its arrays at their declared sizes.
        /// </summary>
        public GX_FULL_DEVICE_INFO(int anyNum)
        {
            emDevType = GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_UNKNOWN;
            emDevType = GX_DEVICE_CLASS_LIST.GX_DEVICE_CLASS_UNKNOWN;
            accessStatus = GX_ACCESS_STATUS.GX_ACCESS_STATUS_UNKNOWN;
            accessStatus = GX_ACCESS_STATUS.GX_ACCESS_STATUS_UNKNOWN;
            // Matches SizeConst = 4 on this field.
            nReserved = new uint[4];
            deviceInfo = new DevInfo(0);
        }
        /// <summary>
        /// The transport views in deviceInfo differ only in which record their bytes hold, so this
        /// class value is what tells them apart.
        /// </summary>
        public GX_DEVICE_CLASS_LIST emDevType;
        public GX_ACCESS_STATUS accessStatus;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] nReserved;
        /// <summary>
        /// The marshalled record is 4 + 4 + 16 bytes of header followed by the 1024-byte union,
        /// 1048 bytes in all.
        /// </summary>
        public DevInfo deviceInfo;
        /// <summary>
        /// Every view starts at offset 0, so all of them read the same leading bytes. The native
        /// union takes the size of its largest member, the 1024-byte reserved array.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DevInfo
        {
            /// <summary>
            /// 832 is the marshalled size of GX_FULL_CXP_DEVICE_INFO: eight ANSI strings totalling
            /// 576 bytes plus 64 UInt32 reserved (256 bytes). The full U3V and USB records have the
            /// same shape, hence the same count below.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 832)]
            public Byte[] stCXPDevInfo;

            /// <summary>
            /// 856 is the marshalled size of GX_FULL_GEV_DEVICE_INFO. Four one-element UInt32
            /// arrays (16 bytes) and one UInt64 (8 bytes) precede the same 832-byte block of
            /// strings and reserved words.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 856)]
            public Byte[] stGEVDevInfo;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 832)]
            public Byte[] stU3VDevInfo;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 832)]
            public Byte[] stUSBDevInfo;

            /// <summary>
            /// At 1024 bytes this is the widest member, so it sets the union's native size and
            /// leaves room past the 856-byte GEV view.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public Byte[] nReserved;
            /// <summary>
            /// The argument is ignored, as in the outer constructor.
            /// </summary>
            public DevInfo(int anyNum)
            {
                // All five fields share one managed reference slot at offset 0, so each assignment
                // here replaces the previous one. After the last line, every name refers to the
                // 1024-byte array.
                stCXPDevInfo = new byte[832];
                stGEVDevInfo = new byte[856];
                stU3VDevInfo = new byte[832];
                stUSBDevInfo = new byte[832];
                nReserved = new byte[1024];
            }
        }
    }

    /// <summary>
    /// CXP设备信息结构体
    /// </summary>
    internal struct GX_CXP_DEVICE_INFO
    {
        /// <summary>
        /// Names are kept as raw byte buffers rather than strings, so a reader must find the
        /// terminator and decode them itself. The record is 6 × 64 + 256 = 640 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chVendorName;                   /// 厂商名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chModelName;                    /// 相机型号名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chManufacturerInfo;             /// 相机厂商信息
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chDeviceVersion;                /// 相机版本号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chSerialNumber;                 /// 相机序列号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chUserDefinedName;              /// 用户自定义名称
        /// <summary>
        /// BYTE_64 counts elements here: 64 UInt32 values take 256 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[]  nReserved;                      /// 预留字段
    };

    /// <summary>
    /// GEV设备信息结构体
    /// </summary>
    internal struct GX_GEV_DEVICE_INFO
    {
        /// <summary>
        /// A one-element ByValArray marshals exactly like a bare UInt32, so the value is read as
        /// nCurrentIp[0]. The four 4-byte fields fill offsets 0–15, which leaves nMacAddress
        /// 8-aligned at offset 16.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nCurrentIp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nCurrentSubNetMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nDefaultGateWay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nNetExport;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt64[] nMacAddress;

        /// <summary>
        /// The name buffers start at byte 24, after the address block. The whole record is 24 + 384
        /// + 256 = 664 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chVendorName;                   /// 厂商名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;                    /// 相机型号名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chManufacturerInfo;             /// 相机厂商信息
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDeviceVersion;                /// 相机版本号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;                 /// 相机序列号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chUserDefinedName;              /// 用户自定义名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;                      /// 预留字段
    };

    /// <summary>
    /// USB3.0设备信息结构体
    /// </summary>
    internal struct GX_U3V_DEVICE_INFO
    {
        /// <summary>
        /// Same shape as the CXP record: six 64-byte name buffers followed by 64 UInt32, 640 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chVendorName;                   /// 厂商名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;                    /// 相机型号名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chManufacturerInfo;             /// 相机厂商信息
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDeviceVersion;                /// 相机版本号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;                 /// 相机序列号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chUserDefinedName;              /// 用户自定义名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;                      /// 预留字段
    };

    /// <summary>
    /// USB2.0设备信息结构体
    /// </summary>
    internal struct GX_USB_DEVICE_INFO
    {
        /// <summary>
        /// Identical layout to the U3V record above.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chVendorName;                   /// 厂商名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;                    /// 相机型号名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chManufacturerInfo;             /// 相机厂商信息
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDeviceVersion;                /// 相机版本号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;                 /// 相机序列号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chUserDefinedName;              /// 用户自定义名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;                      /// 预留字段
    };

    /// <summary>
    /// 全称CXP设备信息结构体
    /// </summary>
    internal struct GX_FULL_CXP_DEVICE_INFO
    {
        /// <summary>
        /// With the default ANSI character set, each ByValTStr is an inline byte buffer of
        /// SizeConst bytes, here 64. The marshaller turns it into a managed string, so no manual
        /// decoding is needed, unlike the Byte[] records.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chVendorName;                   /// 厂商名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chModelName;                    /// 相机型号名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chSerialNumber;                 /// 相机序列号
        /// <summary>
        /// The display name alone gets 128 bytes. The string block totals 7 × 64 + 128 = 576 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public String chDisplayName;                  /// 显示名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chDeviceID;                     /// 设备ID
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chManufacturerInfo;             /// 相机厂商信息
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chDeviceVersion;                /// 相机版本号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chUserDefinedName;              /// 用户自定义名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;                    /// 预留字段
    };

    /// <summary>
    /// 全称GEV设备信息结构体
    /// </summary>
    internal struct GX_FULL_GEV_DEVICE_INFO
    {
        /// <summary>
        /// Same 24-byte address block as GX_GEV_DEVICE_INFO, so the strings begin at offset 24 and
        /// the record ends at 856 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nCurrentIp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nCurrentSubNetMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nDefaultGateWay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nNetExport;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt64[] nMacAddress;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chVendorName;                   /// 厂商名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chModelName;                    /// 相机型号名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chSerialNumber;                 /// 相机序列号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public String chDisplayName;                  /// 显示名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chDeviceID;                     /// 设备ID
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chManufacturerInfo;             /// 相机厂商信息
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chDeviceVersion;                /// 相机版本号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chUserDefinedName;              /// 用户自定义名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;                    /// 预留字段
    };

    /// <summary>
    /// 全称U3V设备信息结构体
    /// </summary>
    internal struct GX_FULL_U3V_DEVICE_INFO
    {
        /// <summary>
        /// Same shape and 832-byte size as the full CXP record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chVendorName;                   /// 厂商名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chModelName;                    /// 相机型号名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chSerialNumber;                 /// 相机序列号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public String chDisplayName;                  /// 显示名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chDeviceID;                     /// 设备ID
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chManufacturerInfo;             /// 相机厂商信息
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chDeviceVersion;                /// 相机版本号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chUserDefinedName;              /// 用户自定义名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;                    /// 预留字段
    };

    /// <summary>
    /// 全称USB2.0设备信息结构体
    /// </summary>
    internal struct GX_FULL_USB_DEVICE_INFO
    {
        /// <summary>
        /// Same shape and 832-byte size as the full CXP and U3V records.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chVendorName;                   /// 厂商名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chModelName;                    /// 相机型号名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chSerialNumber;                 /// 相机序列号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public String chDisplayName;                  /// 显示名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chDeviceID;                     /// 设备ID
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chManufacturerInfo;             /// 相机厂商信息
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chDeviceVersion;                /// 相机版本号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public String chUserDefinedName;              /// 用户自定义名称
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;                    /// 预留字段
    };

    /// <summary>
    /// GEV相机设备信息结构体
    /// </summary>
    internal struct GEV_DEVICE_INFO_INTERNAL
    {
        /// <summary>
        /// No field carries a MarshalAs size, so its strings would marshal as pointers rather than
        /// inline buffers. Its address fields are UInt64 where the native records above use UInt32,
        /// so it does not share their byte layout.
        /// </summary>
        public GX_DEVICE_CLASS_LIST     emDevType;          /// 设备类型信息
        public GX_ACCESS_STATUS accessStatus;       /// 设备当前状态，详见 GX_ACCESS_STATUS
        public String                        chVendorName;          ///<  厂商名称
        public String                        chModelName;           ///<  相机型号名称
        public String                        chSerialNumber;        ///<  相机序列号
        public String                        chDisplayName;         ///<  显示名称
        public String                        chDeviceID;            ///<  设备ID
        public String                        chUserDefinedName;     ///<  用户自定义名称
        public UInt64 nCurrentIp;        /// 当前IP
        public UInt64 nCurrentSubNetMask;/// 当前子网掩码
        public UInt64 nDefaultGateWay;   /// 默认网关
        public UInt64 nMacAddress;       /// Mac地址
        public String                        chInterfaceDesc;     ///  网口描述
        public UInt32 nInterfaceIP;      /// 网口IP
        public UInt32 nInterfaceSubMask; /// 网口子网掩码
        public UInt32 nInterfaceGateWay; /// 网口网关
        public UInt64 nInterfaceMac;    /// 网口Mac地址
    };

    /// <summary>
    /// X口相机设备相关结构体
    /// </summary>
    internal struct GX_CXP_INTERFACE_INFO
    {
        /// <summary>
        /// 64 + 64 + 64 + 4 + 65 × 4 = 456 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chInterfaceID;           /// CXP采集卡ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chDisplayName;           /// 采集卡显示名字
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]    chSerialNumber;          /// 采集卡SN号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[]  ui32InitFlag;            /// 采集卡初始化状态
        /// <summary>
        /// 65 UInt32 values here, one more than in the sibling records.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
        public UInt32[]  nReserved;               /// 预留
    };

    /// <summary>
    /// GEV采集卡结构体
    /// </summary>
    internal struct GX_GEV_INTERFACE_INFO
    {
        /// <summary>
        /// Three 64-byte names and a 256-byte description, then 256 reserved bytes, 704 bytes in
        /// all; this is the widest member of GX_INTERFACE_INFO.IFInfo.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]   chInterfaceID;            /// GEV采集卡ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]   chDisplayName;            /// 采集卡显示名字
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[]   chSerialNumber;           /// 采集卡SN号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_256)]
        public Byte[]   szDescription;            /// GEV采集卡描述
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;                /// 预留
    };

    /// <summary>
    /// U3V相机接口结构体
    /// </summary>
    internal struct GX_U3V_INTERFACE_INFO
    {
        /// <summary>
        /// Three 64-byte names plus 64 UInt32, 448 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chInterfaceID;      /// U3V相机接口ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDisplayName;      /// USB3.0相机接口显示名
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;     /// USB3.0相机接口SN号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;        /// 预留
    };

    /// <summary>
    /// USB2.0相机接口结构体
    /// </summary>
    internal struct GX_USB_INTERFACE_INFO
    {
        /// <summary>
        /// Identical layout and 448-byte size to the U3V interface record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chInterfaceID;      /// USB2.0相机接口ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDisplayName;      /// USB2.0相机接口显示名
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;     /// USB2.0相机接口SN号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;        /// 预留
    };

    /// <summary>
    /// 采集卡信息结构体
    /// </summary>
    internal struct GX_INTERFACE_INFO
    {
        /// <summary>
        /// Holds the transport flag that says which of the overlapping ifInfo members carries the
        /// record.
        /// </summary>
        public GX_TL_TYPE_LIST emTLayerType;     /// 传输层协议类型

        /// <summary>
        /// With the 4-byte tag and these 16 reserved bytes, ifInfo starts at offset 20.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] nReserved;               /// 预留
        public IFInfo ifInfo;

        /**
         * \struct ifInfo
         * \brief 采集卡信息
         */
        [StructLayout(LayoutKind.Explicit)]
        public struct IFInfo
        {
            /// <summary>
            /// Each member struct holds only array references, so the members overlap slot by slot
            /// in managed memory and their leading arrays share one slot.
            /// </summary>
            [FieldOffset(0)]
            public GX_CXP_INTERFACE_INFO    stCXPIFInfo;            /// X口采集卡信息
            [FieldOffset(0)]
            public GX_GEV_INTERFACE_INFO    stGEVIFInfo;            /// G口采集卡信息
            [FieldOffset(0)]
            public GX_U3V_INTERFACE_INFO    stU3VIFInfo;            /// U口3.0接口相机信息
            [FieldOffset(0)]
            public GX_USB_INTERFACE_INFO    stUSBIFInfo;            /// U口2.0接口相机信息
            /// <summary>
            /// Shares offset 0, and with it the managed reference slot, with each member's
            /// chInterfaceID array. At 256 bytes it is smaller than every member, so it does not
            /// set the union's native size.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public UInt32[] nReserved;        /// 预留
        };
    };

    /// <summary>
    /// X口特殊采集卡结构体
    /// </summary>
    internal struct GX_CXP_SPECIAL_INTERFACE_INFO
    {
        /// <summary>
        /// 4 × 64 + 256 + 4 + 65 × 4 = 776 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;                /// 模块名
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chInterfaceID;              /// CXP采集卡ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDisplayName;              /// 采集卡显示名字
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;             /// 采集卡SN号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_256)]
        public Byte[] szDescription;              /// CXP采集卡描述
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] ui32InitFlag;             /// 采集卡初始化状态
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
        public UInt32[] nReserved;                /// 预留
    };

    /// <summary>
    /// GEV特殊采集卡结构体
    /// </summary>
    internal struct GX_GEV_SPECIAL_INTERFACE_INFO
    {
        /// <summary>
        /// 4 × 64 + 256 = 512 bytes of text, then four 4-byte fields bring the offset to 528, which
        /// is 8-aligned for nMacAddress. With 256 reserved bytes the record is 792 bytes, the
        /// largest special member.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;                /// 模块名
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chInterfaceID;              /// GEV采集卡ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDisplayName;              /// 采集卡显示名字
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;             /// 采集卡SN号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_256)]
        public Byte[] szDescription;              /// GEV采集卡描述
        /// <summary>
        /// One-element arrays marshal as plain UInt32 values, read as nIp[0] and likewise for the
        /// next three fields.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nIp;      /// 采集卡IP
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nSubNetMask;/// 子网掩码
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nGateWay;   /// 网关
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nNop;       /// 预留
        /// <summary>
        /// Lies at byte 528 of the record because the four 4-byte fields before it keep it
        /// 8-aligned without padding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt64[] nMacAddress;      /// 采集卡MAC地址
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;                /// 预留
    };

    /// <summary>
    /// U3V特殊采集卡结构体
    /// </summary>
    internal struct GX_U3V_SPECIAL_INTERFACE_INFO
    {
        /// <summary>
        /// 4 × 64 + 256 + 256 = 768 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;        /// 模块名
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chInterfaceID;      /// U3V相机接口ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDisplayName;      /// USB3.0相机接口显示名
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;     /// USB3.0相机接口SN号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_256)]
        public Byte[] szDescription;      /// U3V相机接口描述
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;        /// 预留
    };

    /// <summary>
    /// USB2.0特殊采集卡结构体
    /// </summary>
    internal struct GX_USB_SPECIAL_INTERFACE_INFO
    {
        /// <summary>
        /// Same layout and 768-byte size as the U3V special record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;        /// 模块名
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chInterfaceID;      /// USB2.0相机接口ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDisplayName;      /// USB2.0相机接口显示名
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;     /// USB2.0相机接口SN号
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_256)]
        public Byte[] szDescription;      /// USB2.0相机接口描述
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;        /// 预留
    };

    /// <summary>
    /// 特殊采集卡信息结构体
    /// </summary>
    internal struct GX_INTERFACE_SPECIAL_INFO
    {
        /// <summary>
        /// Holds the transport flag that tells which member of ifInfo applies, as in
        /// GX_INTERFACE_INFO.
        /// </summary>
        public GX_TL_TYPE_LIST emTLayerType;     /// 传输层协议类型
        /// <summary>
        /// 4-byte tag plus 20 reserved bytes puts ifInfo at offset 24, which suits the 8-byte
        /// alignment the GEV member's UInt64 requires.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public UInt32[] nReserved;               /// 预留字段

        /// <summary>
        /// With Size = 1024 the union pads past its largest member (792 bytes), so the whole record
        /// marshals to 24 + 1024 = 1048 bytes.
        /// </summary>
        public IFInfo ifInfo;

        /**
         * \struct ifInfo
         * \brief 采集卡信息
         */
        /// <summary>
        /// Size sets the union to 1024 bytes. A reserved array member would share its managed
        /// slot with the first array of every member and replace it on unmarshalling.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1024)]
        public struct IFInfo
        {
            [FieldOffset(0)]
            public GX_CXP_SPECIAL_INTERFACE_INFO    stCXPIFInfo;            /// X口采集卡信息
            [FieldOffset(0)]
            public GX_GEV_SPECIAL_INTERFACE_INFO    stGEVIFInfo;            /// G口采集卡信息
            [FieldOffset(0)]
            public GX_U3V_SPECIAL_INTERFACE_INFO    stU3VIFInfo;            /// U3.0口采集卡信息
            [FieldOffset(0)]
            public GX_USB_SPECIAL_INTERFACE_INFO    stUSBIFInfo;            /// U2.0口采集卡信息
        }
    };

    /// <summary>
    /// 视频帧结构体
    /// </summary>
    internal struct GX_FRAME_DATA
    {
        /// <summary>
        /// Pointer fields change size with process bitness, so every later offset differs between
        /// 32- and 64-bit processes. On 64-bit, pImgBuf sits at offset 8 after 4 bytes of padding.
        /// </summary>
        public GX_FRAME_STATUS_LIST nStatus;        /// 状态
        public IntPtr pImgBuf;         /// 图像缓冲区地址
        public int nWidth;           /// 图像宽度
        public int nHeight;          /// 图像高度
        public int nPixelFormat;     /// 图像格式
        /// <summary>
        /// Byte count of the data at pImgBuf, which readers use as the buffer length.
        /// </summary>
        public int nImgSize;         /// 图像大小
        public UInt64 nFrameID;        /// 设备Block的ID，表示设备输出图像的ID号
        public UInt64 nTimestamp;      /// 图像时间戳
        public IntPtr pUserParam;      /// 用户私有参数
        /// <summary>
        /// Declared UInt64 rather than IntPtr, so it stays 8 bytes wide in both 32- and 64-bit
        /// processes.
        /// </summary>
        public UInt64 pChunkDataHandle;/// 图像Chunk数据列表句柄
    };

    /// <summary>
    /// 图像帧缓冲区结构体
    /// </summary>
    internal struct GX_FRAME_BUFFER
    {
        public UInt64 nFrameID;        /// 设备Block的ID，表示设备输出图像的ID号
        public UInt64 nTimestamp;      /// 图像时间戳
        public UInt64 nBufID;          /// 缓冲区ID
        /// <summary>
        /// Carried as UInt64, so it has to be turned into an IntPtr before use as a pointer. It
        /// stays 8 bytes regardless of bitness.
        /// </summary>
        public UInt64 pImgBuf;         /// 图像缓冲区地址
        public GX_FRAME_STATUS_LIST nStatus;        /// 状态
        public UInt32 nWidth;          /// 图像宽度
        public UInt32 nHeight;         /// 图像高度
        public UInt32 nPixelFormat;    /// 图像格式
        public UInt32 nImgSize;        /// 图像大小
        /// <summary>
        /// Offsets of this image inside the sensor area, in pixels.
        /// </summary>
        public UInt32 nOffsetX;        /// 图像X方向偏移
        public UInt32 nOffsetY;        /// 图像Y方向偏移
        public IntPtr pUserParam;      /// 用户私有参数
        public UInt64 pChunkDataHandle;/// 图像Chunk数据列表句柄

        /// <summary>
        /// 21 UInt32 of reserved space at the end of the record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public UInt32[] reserved;/// 预留
    };


    /// <summary>
    /// 视频帧结构体
    /// </summary>
    internal struct GX_FRAME_CALLBACK_PARAM
    {
        /// <summary>
        /// Field order differs from GX_FRAME_DATA: the user pointer comes first and size precedes
        /// width. The two structs are therefore not interchangeable by layout, even though their
        /// fields carry the same meanings.
        /// </summary>
        public IntPtr pUserParam;      /// 用户图像数据指针
        public GX_FRAME_STATUS_LIST status;          /// 帧属性
        public IntPtr pImgBuf;         /// 图像缓冲区地址
        public int nImgSize;         /// 图像大小
        public int nWidth;           /// 图像宽度
        public int nHeight;          /// 图像高度
        public int nPixelFormat;     /// 图像格式
        public UInt64 nFrameID;        /// 设备Block的ID，表示设备输出图像的ID号
        public UInt64 nTimestamp;      /// 图像时间戳
        public UInt64 pChunkDataHandle;/// 图像Chunk数据列表句柄

        /// <summary>
        /// 64 int values reserved at the tail, 256 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public int[] reserved;/// 预留
    };

    /// <summary>
    /// 枚举类型值结构体
    /// </summary>
    internal struct GX_ENUM_VALUE_DES
    {
        /// <summary>
        /// 8-byte value, 128-byte name buffer and 16 reserved bytes, 152 bytes in all.
        /// </summary>
        public UInt64 nCurValue;         /// 符号值

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public string strCurSymbolic;      /// 符号名称

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] reserved;  /// 预留
    };


    /// <summary>
    /// 枚举类型功能值查询结构体
    /// </summary>
    internal struct GX_ENUM_VALUE
    {
        /// <summary>
        /// Occupies the first 152 bytes; nSupportedNum follows at offset 152.
        /// </summary>
        public GX_ENUM_VALUE_DES stCurValue;      /// 枚举类型结构体

        /// <summary>
        /// Read only indexes below this count. The array always marshals all 128 slots whatever the
        /// count is.
        /// </summary>
        public UInt32 nSupportedNum;       /// 支持的属性值总数
        /// <summary>
        /// 128 × 152 = 19456 bytes inline, starting at offset 160 after padding to 8-byte
        /// alignment. The whole struct is 19680 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public GX_ENUM_VALUE_DES[]
            nArrySupportedValue;               /// 可取属性值支持的最大数量为128

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public int[] reserved;
    };

    /// <summary>
    /// 枚举类型枚举条目值结构体
    /// </summary>
    public struct GX_ENUM_ITEM_VALUE
    {
        /// <summary>
        /// Public counterpart of GX_ENUM_VALUE_DES with the same field types and order, so it has
        /// the same 152-byte layout.
        /// </summary>
        public UInt64 nCurValue;            /// 符号值

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public string strCurSymbolic;         /// 符号名称

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] reserved;
    };

    /// <summary>
    /// 整型功能值查询结构体
    /// </summary>
    internal struct GX_INT_VALUE
    {
        /// <summary>
        /// nCurValue lies between nMin and nMax. nInc is the step between allowed values; with nMin
        /// 0 and nInc 4, the values 0, 4, 8 … are valid.
        /// </summary>
        public Int64 nCurValue; /// 当前值
        public Int64 nMin;      /// 最小值
        public Int64 nMax;      /// 最大值
        public Int64 nInc;      /// 增值

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public int[] reserved;
    };

    /// <summary>
    /// 浮点型功能值查询结构体
    /// </summary>
    internal struct GX_FLOAT_VALUE
    {
        /// <summary>
        /// Four doubles fill bytes 0–31; bIncIsValid sits at 32 and szUnit at 33–40.
        /// </summary>
        public Double dCurValue;    /// 当前值
        public Double dMin;         /// 最小值
        public Double dMax;         /// 最大值
        public Double dInc;         /// 增量值
        /// <summary>
        /// Non-zero means dInc is meaningful; zero means the value has no fixed step.
        /// </summary>
        public Byte bIncIsValid;    /// 增量值是否有效
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public String szUnit;         /// Unit信息
        /// <summary>
        /// Starts at offset 44 after padding to 4-byte alignment. The struct ends at 108 and is
        /// padded to 112 for the doubles.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public UInt32[] reserved;     /// 预留
    };

    /// <summary>
    /// 相机基本属性信息结构体
    /// </summary> 
    internal struct GX_DEVICE_BASE_INFO
    {
        /// <summary>
        /// The six name buffers take 96 + 132 + 68 + 68 = 364 bytes, so accessStatus sits at offset
        /// 364.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String szVendorName;             /// 设备厂商
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String szModelName;              /// 设备型号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String szSN;                     /// 设备SN号
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]//GX_INFO_LENGTH.BYTE_128,应为128上对齐值
        public String szDisplayName;            /// 相机用户名
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 68)]//GX_INFO_LENGTH.BYTE_64,应为64上对齐值
        public String szDeviceID;               /// 设备ID
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 68)]//GX_INFO_LENGTH.BYTE_64,应为64上对齐值
        public String szUserID;                 /// 用户自定义ID
        /// <summary>
        /// Shares its numbering with GX_ACCESS_STATUS, in which 1 means the camera can be opened
        /// read/write.
        /// </summary>
        public GX_ACCESS_STATUS accessStatus;   /// 相机登录模式
        public GX_DEVICE_CLASS_LIST deviceClass;    /// 相机设备类型

        /// <summary>
        /// 300 signed bytes reserved. With the two 4-byte enums the record ends at 672 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public sbyte[] reserved;                /// 预留
    };

    /// <summary>
    /// 相机属性字符型值信息结构体
    /// </summary>
    internal struct GX_FEATURE_NAME
    {
        /// <summary>
        /// One 128-byte ANSI buffer, used wherever a single feature name is passed by value.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public String strFeatureName;
    };

    /// <summary>
    /// Gige动作指令结果结构体
    /// </summary>
    public struct GX_GIGE_ACTION_COMMAND_RESULT
    {
        /** 设备地址 */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] DeviceAddress;

        /** 状态 */
        public int Status;
    };

    /// <summary>
    /// 采集状态回调函数类型
    /// </summary>
    internal unsafe delegate void GXCaptureCallBack(ref GX_FRAME_CALLBACK_PARAM pFrameData);

    /// <summary>
    /// 设备掉线回调函数类型
    /// </summary>
    /// <param name="pUserParam">用户私有参数</param>
    internal unsafe delegate void GXDeviceOfflineCallBack(IntPtr pUserParam);

    /// <summary>
    /// 设备断开回调函数类型
    /// </summary>
    /// <param name="pUserParam">用户私有参数</param>
    internal unsafe delegate void GXDeviceDisconnectCallBack(IntPtr pUserParam);

    /// <summary>
    /// 设备重连回调函数类型
    /// </summary>
    /// <param name="pUserParam">用户私有参数</param>
    internal unsafe delegate void GXDeviceReconnectCallBack(IntPtr pUserParam);

    /// <summary>
    /// 属性回调函数类型
    /// </summary>
    /// <param name="strFeatureName">属性名称</param>
    /// <param name="pUserParam">用户私有参数</param>
    internal unsafe delegate void GXFeatureCallBackByString(String strFeatureName, IntPtr pUserParam);

    /// <summary>
    /// Codes for the image-processing calls. Apart from DX_OK = 0, none collides with
    /// GX_STATUS_LIST, whose values run from -1 to -16.
    /// </summary>
    internal enum DX_STATUS
    {
        DX_OK                           = 0,     ///< 成功
        DX_PARAMETER_INVALID            = -101, ///< 参数非法 [-101,-199)
        DX_PARAMETER_OUT_OF_BOUND       = -102, ///< 参数超出有效范围
        DX_NOT_ENOUGH_SYSTEM_MEMORY     = -103, ///< 申请内存空间失败
        DX_NOT_FIND_DEVICE              = -104, ///< 未发现设备
        DX_STATUS_NOT_SUPPORTED         = -105, ///< 操作不支持
        DX_CPU_NOT_SUPPORT_ACCELERATE   = -106,  ///< CPU不支持加速
        DX_PARAMETER_NOT_INITIALIZED    = -107, ///< 参数指向对象未初始化
        DX_FILE_OPEN_FAIL               = -108, ///< 打开文件失败
        DX_FILE_READ_FAIL               = -109, ///< 读文件失败
    };

    /// <summary>
    /// RGB通道排序方式
    /// </summary>
    internal enum DX_RGB_CHANNEL_ORDER
    {
        /// <summary>
        /// DX_ORDER_BGR takes the implicit next value, 1.
        /// </summary>
        DX_ORDER_RGB    = 0,    ///< 按照RGB顺序
        DX_ORDER_BGR,   ///< 按照BGR顺序
    };

    /// <summary>
    /// Parameter block for IGXFlatFieldCorrection. The bright and dark frames must share this
    /// width, height and pixel format.
    /// </summary>
    public struct GX_FLAT_FIELD_CORRECTION_PARAMETER
    {

        /// <summary>
        /// The caller owns both buffers, which must stay valid while the calculation reads them.
        /// </summary>
        public IntPtr pBrightBuf;			///<亮场图存储内存地址,内存数据图像格式为无压缩RAW8,行数据对齐,连续内存
        public IntPtr pDarkBuf;				///<暗场图存储内存地址,内存数据图像格式为无压缩RAW8,行数据对齐,连续内存
        public GX_PIXEL_FORMAT_ENTRY emPixelFormat;	///< 图像帧的像素格式,输出格式只支持RAW8
        public Int32 nImgWid;				///< 图像的宽度（单位：像素）
        public Int32 nImgHei;				///< 图像的高度（单位：像素）
        /// <summary>
        /// Size of the blocks over which correction coefficients are computed.
        /// </summary>
        public Int32 nFFCBlockSize;			///<平场校正系数校正块大小（具体见:块大小解释）
        /// <summary>
        /// Target grey level the corrected image is scaled toward.
        /// </summary>
        public Int32 nFFCExpectedGray;		///<平场校正的期望灰度值
        /// <summary>
        /// 64 Int32 values reserved, 256 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Int32[] arrReserved;
    };

    /// <summary>
    /// Status codes of the driver. The wrappers also use them directly; -15 stands for a failed
    /// memory allocation.
    /// </summary>
    public enum GX_STATUS_LIST
    {
        /// <summary>
        /// -2, -9 and -10 have no names. Casting such a code to this enum yields an unnamed value
        /// rather than an exception.
        /// </summary>
        GX_STATUS_SUCCESS = 0,
        GX_STATUS_ERROR = -1,
        GX_STATUS_NOT_FOUND_DEVICE = -3,
        GX_STATUS_OFFLINE = -4,
        GX_STATUS_INVALID_PARAMETER = -5,
        GX_STATUS_INVALID_HANDLE = -6,
        GX_STATUS_INVALID_CALL = -7,
        GX_STATUS_INVALID_ACCESS = -8,
        GX_STATUS_OUT_OF_RANGE = -11,
        GX_STATUS_NOT_IMPLEMENTED = -12,
        GX_STATUS_NOT_INIT_API = -13,
        GX_STATUS_TIMEOUT = -14,
        GX_STATUS_NULL_POINTER = -16,
    }

    /// <summary>
    /// GenICam PFNC pixel format codes: bits 24-31 say mono (0x01) or colour (0x02), bits 16-23
    /// give the bits per pixel. Bayer formats count as mono there.
    /// </summary>
    public enum GX_PIXEL_FORMAT_ENTRY
    {
        /// <summary>
        /// Worked examples: MONO8 0x01080001 has top byte 0x01 (mono) and 0x08 = 8 bits. MONO10
        /// 0x01100003 stores 10 bits in 0x10 = 16. MONO10_PACKED 0x010C0004 packs into 0x0C = 12
        /// bits. RGB8 0x02180014 is colour at 0x18 = 24 bits, and RGBA8 0x02200016 is 0x20 = 32
        /// bits.
        /// </summary>
        GX_PIXEL_FORMAT_UNDEFINED = 0,
        GX_PIXEL_FORMAT_MONO8 = 0x01080001,
        GX_PIXEL_FORMAT_MONO10 = 0x01100003,
        GX_PIXEL_FORMAT_MONO12 = 0x01100005,
        GX_PIXEL_FORMAT_MONO16 = 0x01100007,
        GX_PIXEL_FORMAT_MONO10_PACKED = 0x010C0004,
        GX_PIXEL_FORMAT_MONO12_PACKED = 0x010C0006,
        /// <summary>
        /// Bayer codes share the mono high byte and differ from the mono ones only in their low
        /// 16-bit identifier.
        /// </summary>
        GX_PIXEL_FORMAT_BAYER_GR8 = 0x01080008,
        GX_PIXEL_FORMAT_BAYER_RG8 = 0x01080009,
        GX_PIXEL_FORMAT_BAYER_GB8 = 0x0108000A,
        GX_PIXEL_FORMAT_BAYER_BG8 = 0x0108000B,
        GX_PIXEL_FORMAT_BAYER_GR10 = 0x0110000C,
        GX_PIXEL_FORMAT_BAYER_RG10 = 0x0110000D,
        GX_PIXEL_FORMAT_BAYER_GB10 = 0x0110000E,
        GX_PIXEL_FORMAT_BAYER_BG10 = 0x0110000F,
        GX_PIXEL_FORMAT_BAYER_GR12 = 0x01100010,
        GX_PIXEL_FORMAT_BAYER_RG12 = 0x01100011,
        GX_PIXEL_FORMAT_BAYER_GB12 = 0x01100012,
        GX_PIXEL_FORMAT_BAYER_BG12 = 0x01100013,
        GX_PIXEL_FORMAT_BAYER_GR12_PACKED = 0x010C002A,
        GX_PIXEL_FORMAT_BAYER_RG12_PACKED = 0x010C002B,
        GX_PIXEL_FORMAT_BAYER_GB12_PACKED = 0x010C002C,
        GX_PIXEL_FORMAT_BAYER_BG12_PACKED = 0x010C002D,
        GX_PIXEL_FORMAT_RGB8 = 0x02180014,
        GX_PIXEL_FORMAT_BGR8 = 0x02180015,
        GX_PIXEL_FORMAT_RGBA8 = 0x02200016,
        GX_PIXEL_FORMAT_BGRA8 = 0x02200017,
        GX_PIXEL_FORMAT_YUV422_8 = 0x0210001F,
    }

    /// <summary>
    /// Bayer interpolation: 0 nearest neighbour, 1 bilinear.
    /// </summary>
    public enum GX_BAYER_CONVERT_TYPE_LIST
    {
        /// <summary>
        /// The value used by COLOR_IMG_PROCESS.cvType.
        /// </summary>
        GX_RAW2RGB_NEIGHBOUR = 0,
        GX_RAW2RGB_BILINEAR = 1,
    }

    /// <summary>
    /// Which 8 bits of a wider sample are kept: GX_BIT_n_m keeps bits n to m.
    /// </summary>
    public enum GX_VALID_BIT_LIST
    {
        /// <summary>
        /// For a 10-bit sample of 512 (bit 9 set), GX_BIT_2_9 keeps bits 2–9 and yields 512
        /// &gt;&gt; 2 = 128. GX_BIT_0_7 keeps the low byte and yields 0.
        /// </summary>
        GX_BIT_0_7 = 0,
        GX_BIT_1_8 = 1,
        GX_BIT_2_9 = 2,
        GX_BIT_3_10 = 3,
        GX_BIT_4_11 = 4,
        GX_BIT_5_12 = 5,
        GX_BIT_6_13 = 6,
        GX_BIT_7_14 = 7,
        GX_BIT_8_15 = 8,
    }

    /// <summary>
    /// Only success has a name here, so any other status arrives as an unnamed value.
    /// </summary>
    public enum GX_FRAME_STATUS_LIST
    {
        GX_FRAME_STATUS_SUCCESS = 0,
    }

    /// <summary>
    /// 0 is the default that GX_FULL_DEVICE_INFO's constructor stores.
    /// </summary>
    public enum GX_DEVICE_CLASS_LIST
    {
        GX_DEVICE_CLASS_UNKNOWN = 0,
        GX_DEVICE_CLASS_USB2 = 1,
        GX_DEVICE_CLASS_GEV = 2,
        GX_DEVICE_CLASS_U3V = 3,
        GX_DEVICE_CLASS_SMART = 4,
        GX_DEVICE_CLASS_CXP = 5,
    }

    /// <summary>
    /// What another open of the camera may do at the time of enumeration.
    /// </summary>
    public enum GX_ACCESS_STATUS
    {
        /// <summary>
        /// A status describes the camera as found during enumeration; GX_ACCESS_MODE is what a
        /// caller requests when opening it.
        /// </summary>
        GX_ACCESS_STATUS_UNKNOWN = 0,
        GX_ACCESS_STATUS_READWRITE = 1,
        GX_ACCESS_STATUS_READONLY = 2,
        GX_ACCESS_STATUS_NOACCESS = 3,
    }

    /// <summary>
    /// Numbering starts at 2 and has no value 1. READONLY shares the number 2 with
    /// GX_ACCESS_STATUS_READONLY, but the two enums are distinct types.
    /// </summary>
    public enum GX_ACCESS_MODE
    {
        GX_ACCESS_READONLY = 2,
        GX_ACCESS_CONTROL = 3,
        GX_ACCESS_EXCLUSIVE = 4,
    }

    /// <summary>
    /// Decides how GX_OPEN_PARAM.pszContent is read, for example a dotted IP string for GX_OPEN_IP.
    /// </summary>
    public enum GX_OPEN_MODE
    {
        GX_OPEN_SN = 0,
        GX_OPEN_IP = 1,
        GX_OPEN_MAC = 2,
        GX_OPEN_USERID = 3,
    }

    /// <summary>
    /// Transport layer types; bit flags, so UpdateAllDeviceListEx takes a mask of them.
    /// </summary>
    [Flags]
    public enum GX_TL_TYPE_LIST
    {
        /// <summary>
        /// As one bit per transport, GEV | U3V gives the mask 0x3 and all four give 0xF.
        /// </summary>
        GX_TL_TYPE_UNKNOWN = 0,
        GX_TL_TYPE_GEV = 0x1,
        GX_TL_TYPE_U3V = 0x2,
        GX_TL_TYPE_USB = 0x4,
        GX_TL_TYPE_CXP = 0x8,
    }

    /// <summary>
    /// Numbering starts at 1, so 0 is not a valid feature type.
    /// </summary>
    public enum GX_FEATURE_TYPE
    {
        GX_FEATURE_INT = 1,
        GX_FEATURE_FLOAT = 2,
        GX_FEATURE_ENUM = 3,
        GX_FEATURE_BOOL = 4,
        GX_FEATURE_STRING = 5,
        GX_FEATURE_BUFFER = 6,
        GX_FEATURE_COMMAND = 7,
    }

    /// <summary>
    /// NI: not implemented; UNDEF: not yet known.
    /// </summary>
    public enum GX_NODE_ACCESS_MODE
    {
        /// <summary>
        /// Only RO and RW allow reading; only WO and RW allow writing.
        /// </summary>
        GX_NODE_ACCESS_MODE_NI = 0,
        GX_NODE_ACCESS_MODE_WO = 1,
        GX_NODE_ACCESS_MODE_RO = 2,
        GX_NODE_ACCESS_MODE_RW = 3,
        GX_NODE_ACCESS_MODE_UNDEF = 4,
    }

    /// <summary>
    /// STATIC applies the given address, mask, gateway and user ID; DEFAULT returns the camera to
    /// its power-up address.
    /// </summary>
    public enum GX_IP_CONFIGURE_MODE
    {
        /// <summary>
        /// STATIC uses the supplied settings; DEFAULT ignores them.
        /// </summary>
        GX_IP_CONFIGURE_STATIC = 1,
        GX_IP_CONFIGURE_DEFAULT = 2,
    }

    /// <summary>
    /// RECONNECT drops and restores the link; RESET also returns every feature to its power-up
    /// value.
    /// </summary>
    public enum GX_RESET_DEVICE_MODE
    {
        /// <summary>
        /// Either mode drops the current connection to the camera.
        /// </summary>
        GX_RESET_DEVICE_RECONNECT = 1,
        GX_RESET_DEVICE_RESET = 2,
    }

    /// <summary>
    /// Names the camera to open: pszContent is read as the mode says (SN, IP, MAC or user ID).
    /// </summary>
    internal struct GX_OPEN_PARAM
    {
        /// <summary>
        /// LPStr marshals as a pointer to a null-terminated ANSI copy made for the call, not an
        /// inline buffer. The content is therefore not bound by the fixed lengths used elsewhere.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszContent;
        public GX_OPEN_MODE openMode;
        /// <summary>
        /// Must be one of GX_ACCESS_MODE's three values.
        /// </summary>
        public GX_ACCESS_MODE accessMode;
    };

    /// <summary>
    /// 字符串类型值结构体
    /// </summary>
    internal struct GX_STRING_VALUE
    {
        /// <summary>
        /// Inline 256-byte ANSI buffer. nMaxLength follows at offset 256, already 8-aligned, for a
        /// 264-byte record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_256)]
        public string strCurValue;   /// 当前值
        public Int64 nMaxLength;     /// 最大长度
    };

    /// <summary>
    /// One register field of a stacked port access: Size bytes at Address, read into or written
    /// from pBuffer.
    /// </summary>
    public struct GX_REGISTER_STACK_ENTRY
    {
        /// <summary>
        /// Register address to access on the device.
        /// </summary>
        public UInt64 Address;
        /// <summary>
        /// Must point to at least Size bytes that stay valid for the whole access.
        /// </summary>
        public IntPtr pBuffer;
        /// <summary>
        /// Number of bytes to read or write, 64-bit in all processes.
        /// </summary>
        public UInt64 Size;
    };

    /// <summary>
    /// Raw8转Mono8图像处理结构体, laid out like COLOR_IMG_PROCESS without the colour fields.
    /// </summary>
    internal struct MONO_IMG_PROCESS
    {
        /// <summary>
        /// On 64-bit the three flag bytes take 0–2, fSharpFactor sits at 4, pProLut at 8 and
        /// nLutLength at 16, for 24 bytes. On 32-bit pProLut shrinks to 4 bytes, leaving 16 bytes
        /// in all.
        /// </summary>
        public Byte bDefectivePixelCorrect;
        public Byte bSharpness;
        public Byte bAccelerate;
        /// <summary>
        /// The same factor as COLOR_IMG_PROCESS.fSharpFactor.
        /// </summary>
        public float fSharpFactor;
        public IntPtr pProLut;
        /// <summary>
        /// Entry count of the table at pProLut, kept beside the pointer because the native side
        /// cannot size a bare pointer.
        /// </summary>
        public UInt16 nLutLength;
    };

    /// <summary>
    /// Image geometry for static defect correction, as the caller fills it.
    /// </summary>
    public struct GX_STATIC_DEFECT_CORRECTION
    {
        /// <summary>
        /// Width and height of the delivered image, which may be a region of the sensor.
        /// </summary>
        public UInt32 nImgWidth;
        public UInt32 nImgHeight;
        /// <summary>
        /// Position of the region's top-left pixel on the full sensor.
        /// </summary>
        public UInt32 nImgOffsetX;
        public UInt32 nImgOffsetY;
        /// <summary>
        /// Full sensor width; defect positions are counted on it.
        /// </summary>
        public UInt32 nImgWidthMax;
        /// <summary>
        /// How many bits per sample carry data in the image being corrected.
        /// </summary>
        public GX_ACTUAL_BITS emActualBits;
        public GX_PIXEL_COLOR_FILTER nBayerType;
    };

    /// <summary>
    /// Native layout of GX_STATIC_DEFECT_CORRECTION.
    /// </summary>
    internal struct STATIC_DEFECT_CORRECTION
    {
        /// <summary>
        /// Same field order and types as GX_STATIC_DEFECT_CORRECTION, so a field-by-field copy
        /// between the two keeps the native layout.
        /// </summary>
        public UInt32 nImgWidth;
        public UInt32 nImgHeight;
        public UInt32 nImgOffsetX;
        public UInt32 nImgOffsetY;
        public UInt32 nImgWidthMax;
        public GX_ACTUAL_BITS emActualBits;
        /// <summary>
        /// The Bayer arrangement of the sensor, last field in both structs.
        /// </summary>
        public GX_PIXEL_COLOR_FILTER nBayerType;
    };
}
