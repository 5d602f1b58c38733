/*
 * Wraps the Windows CE registry functions in coredll, plus one kernel I/O control call, as static
 * helpers that exchange values as strings or boxed integers. Reads go from gf_GetfromRegHKCU or
 * gf_GetfromRegHKLM to QueryValue, which opens the key, lets QueryValueEx fetch the value's size
 * and then its data, and closes the key; the text is then cleaned or replaced by a default. Writes
 * go from gp_WritetoRegHKCU or gp_WritetoRegHKLM through SetKeyValue and SetValueEx in the same
 * open, write, close pattern. No key handle is kept between calls.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace BillQuickCE2009
{
    sealed class RegistryCE
    {
        public const int FILE_DEVICE_HAL = 0x00000101;
        public const int METHOD_BUFFERED = 0;
        public const int FILE_ANY_ACCESS = 0;
        /// <summary>
        /// The predefined root keys lie above int.MaxValue, so unchecked casts store them as
        /// negative ints matching the int hkey parameters of the imports.
        /// </summary>
        const int HKEY_CLASSES_ROOT = unchecked((int)0x80000000);
        const int HKEY_CURRENT_USER = unchecked((int)0x80000001);
        const int HKEY_LOCAL_MACHINE = unchecked((int)0x80000002);
        const int HKEY_USERS = unchecked((int)0x80000003);
        const int HKEY_PERFORMANCE_DATA = unchecked((int)0x80000004);
        const int HKEY_CURRENT_CONFIG = unchecked((int)0x80000005);
        const int HKEY_DYN_DATA = unchecked((int)0x80000006);
        /// <summary>
        /// Used as the requested access both when creating and when opening keys, so reads also
        /// open keys with full access.
        /// </summary>
        public const short KEY_ALL_ACCESS = 0x3F;
        public const short REG_DWORD = 4;
        public const short REG_OPTION_NON_VOLATILE = 0;
        public const short REG_SZ = 1;
        public const short NO_ERROR = 0;
        public const short ERROR_NONE = 0;
        public const short ERROR_SUCCESS = 0;
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "KernelIoControl", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int KernelIoControl(int dwIoControlCode, System.IntPtr lpInBuf, int nInBufSize, System.IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegCloseKey", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegCloseKey(int hkey);
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegCreateKeyExW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegCreateKeyEx(int hkey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpSubKey, int Reserved, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpClass, int dwOptions, int samDesired, int lpSecurityAttributes, ref int phkResult, ref int lpdwDisposition);
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegDeleteKeyW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegDeleteKey(int hkey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpSubKey);
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegOpenKeyExW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegOpenKeyEx(int hkey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpSubKey, int ulOptions, int samDesired, ref int phkResult);
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegQueryValueExLong(int hkey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpValueName, int lpReserved, ref int lpType, ref int lpData, ref int lpcbData);
        /// <summary>
        /// Of the three RegQueryValueExW imports, this one passes lpData by value, so QueryValueEx
        /// can pass 0 to learn only a value's type and byte size; the neighbouring imports receive
        /// a DWORD by reference or text into a VBByRefStr string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegQueryValueEx(int hkey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpValueName, int lpReserved, ref int lpType, int lpData, ref int lpcbData);
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegQueryValueExString(int hkey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpValueName, int lpReserved, ref int lpType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpData, ref int lpcbData);
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegSetValueExW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegSetValueExLong(int hkey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpValueName, int Reserved, int dwType, ref int lpValue, int cbData);
        [System.Runtime.InteropServices.DllImport("Coredll", EntryPoint = "RegSetValueExW", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int RegSetValueExString(int hkey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpValueName, int Reserved, int dwType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)] ref string lpValue, int cbData);
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "GetLastError", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
        public static extern int GetLastError();
        public static object CreateNewKey(ref int lSection, ref string sNewKeyName)
        {
            int hkey = 0;
            // No class: an empty string, since Mono cannot marshal a null VBByRefStr.
            string sClass = "";
            int dwDisp = 0;
            RegCreateKeyEx(lSection, ref sNewKeyName, 0, ref sClass, 0, KEY_ALL_ACCESS, 0, ref hkey, ref dwDisp);
            // The handle is closed before it is returned, so the returned number is no longer a
            // usable key handle.
            RegCloseKey(hkey);
            return hkey;
        }
        /// <summary>
        /// Reads a value under HKEY_CURRENT_USER as text; a REG_DWORD of 5 comes back as "5".
        /// </summary>
        public static string gf_GetfromRegHKCU(ref string keybuffer, ref string KeyName, int lType, ref string sDefaultValue)
        {
            int HKEY = HKEY_CURRENT_USER;
            string TheKeyvalue = Conversions.ToString(QueryValue(ref HKEY, ref keybuffer, ref KeyName, lType));
            string Value;
            // A null result from a failed or unsupported read, or a value of only spaces, yields
            // sDefaultValue. Trim removes spaces but not NULs, so a value made only of NULs takes
            // the other branch and comes back as "" rather than the default.
            if (Strings.Trim(TheKeyvalue) == "")
            {
                Value = sDefaultValue;
            }
            else
            {
                // Removes every NUL, including the padding that QueryValueEx can leave at the end
                // of a string, before the final trim.
                TheKeyvalue = Strings.Replace(TheKeyvalue, Strings.Chr(0).ToString(), "", 1, -1, Microsoft.VisualBasic.CompareMethod.Binary);
                Value = Strings.Trim(TheKeyvalue);
            }
            return Value;
        }
        /// <summary>
        /// Same read and cleanup as gf_GetfromRegHKCU, but from HKEY_LOCAL_MACHINE.
        /// </summary>
        public static string gf_GetfromRegHKLM(ref string keybuffer, ref string KeyName, int lType, ref string sDefaultValue)
        {
            int HKEY = HKEY_LOCAL_MACHINE;
            string TheKeyvalue = Conversions.ToString(QueryValue(ref HKEY, ref keybuffer, ref KeyName, lType));
            string Value;
            if (Strings.Trim(TheKeyvalue) == "")
            {
                Value = sDefaultValue;
            }
            else
            {
                TheKeyvalue = Strings.Replace(TheKeyvalue, Strings.Chr(0).ToString(), "", 1, -1, Microsoft.VisualBasic.CompareMethod.Binary);
                Value = Strings.Trim(TheKeyvalue);
            }
            return Value;
        }
        /// <summary>
        /// Opens sKeyName under the given root, reads one value and closes the key. The result
        /// stays null unless QueryValueEx stores a value.
        /// </summary>
        public static object QueryValue(ref int lSection, ref string sKeyName, ref string sValueName, int lType)
        {
            int hkey = 0;
            RegOpenKeyEx(lSection, ref sKeyName, 0, KEY_ALL_ACCESS, ref hkey);
            object ReturnvalueEx = null;
            QueryValueEx(hkey, sValueName, ref ReturnvalueEx, lType);
            RegCloseKey(hkey);
            return ReturnvalueEx;
        }
        /// <summary>
        /// Reads in two passes: the first call passes no buffer and fills in cData and the stored
        /// type; the second reads the data into a buffer of that size. The return value is the
        /// registry result code, or -1 for types that are not handled.
        /// </summary>
        public static int QueryValueEx(int lhKey, string szValueName, ref object vValue, int lType)
        {
            int cData = 0;
            int lValue = 0;
            // lType is passed by reference, so the switch below acts on the type actually stored
            // in the registry, not on the type the caller asked for.
            int Result = RegQueryValueEx(lhKey, ref szValueName, 0, ref lType, 0, ref cData);
            switch (lType)
            {
                case REG_SZ:
                    // Allocates a buffer of cData characters filled with NULs, which is at
                    // least as large as the byte count the registry reported.
                    string sValue = Strings.StrDup(cData, '\0');
                    Result = RegQueryValueExString(lhKey, ref szValueName, 0, ref lType, ref sValue, ref cData);
                    if (Result == NO_ERROR)
                    {
                        // cData is a byte count, while Left counts characters: for "abc" stored as
                        // 8 bytes, seven characters are kept, so trailing NULs can remain, and the
                        // gf_ readers strip them.
                        vValue = Strings.Left(sValue, cData - 1);
                    }
                    else
                    {
                        vValue = null;
                    }
                    break;
                // cData is still 4 from the sizing call, which matches the int that receives the
                // value; on failure vValue is left as it was.
                case REG_DWORD:
                    Result = RegQueryValueExLong(lhKey, ref szValueName, 0, ref lType, ref lValue, ref cData);
                    if (Result == NO_ERROR)
                    {
                        vValue = lValue;
                    }
                    break;
                // Other stored types, such as binary or multi-string data, are not read and leave
                // vValue unchanged.
                default:
                    Result = -1;
                    break;
            }
            return Result;
        }
        /// <summary>
        /// Opens an existing key with full access, writes one value and closes the key; no key is
        /// created here.
        /// </summary>
        public static void SetKeyValue(ref int lSection, ref string sKeyName, ref string sValueName, ref object vValueSetting, ref int lValueType)
        {
            int hkey = 0;
            RegOpenKeyEx(lSection, ref sKeyName, 0, KEY_ALL_ACCESS, ref hkey);
            SetValueEx(hkey, ref sValueName, ref lValueType, ref vValueSetting);
            RegCloseKey(hkey);
        }
        /// <summary>
        /// Writes vValue with the byte length its type needs. Any lType other than REG_SZ or
        /// REG_DWORD writes nothing and returns 0, the same code as success.
        /// </summary>
        public static int SetValueEx(int hkey, ref string sValueName, ref int lType, ref object vValue)
        {
            int lValue = 0;
            int Ret = 0;
            switch (lType)
            {
                case REG_SZ:
                    // Data is a string.
                    string szData = Conversions.ToString(vValue) + '\0';
                    // Two bytes per UTF-16 character, terminator included: "abc" becomes four
                    // characters and is written as 8 bytes.
                    Ret = RegSetValueExString(hkey, ref sValueName, 0, lType, ref szData, Strings.Len(szData) * 2);
                    break;
                case REG_DWORD:
                    // Data is a dWord. Make sure it is a Long.
                    lValue = Conversions.ToInteger(vValue);
                    Ret = RegSetValueExLong(hkey, ref sValueName, 0, lType, ref lValue, 4);
                    break;
            }
            return Ret;
        }
        /// <summary>
        /// Creates the key if needed, then writes TheKeyValue as a REG_SZ string under
        /// HKEY_CURRENT_USER.
        /// </summary>
        public static void gp_WritetoRegHKCU(ref string BufferString, ref string TheKey, ref string TheKeyValue)
        {
            int Section;
            Section = HKEY_CURRENT_USER;
            // Creating the key first means SetKeyValue can open it even on first use; the returned
            // number is discarded.
            CreateNewKey(ref Section, ref BufferString);
            Section = HKEY_CURRENT_USER;
            string sKeyName = BufferString;
            string sValueName = TheKey;
            // This method always writes text.
            int lValueType = REG_SZ;
            object vValueSetting = TheKeyValue;
            SetKeyValue(ref Section, ref sKeyName, ref sValueName, ref vValueSetting, ref lValueType);
            // SetValueEx does not change vValueSetting, so this writes the same text back to the
            // by-reference argument.
            TheKeyValue = Conversions.ToString(vValueSetting);
        }
        /// <summary>
        /// Unlike the HKCU writer, no key is created first, so the key under HKEY_LOCAL_MACHINE
        /// must already exist for the write to reach it. IValueType picks string or DWORD storage.
        /// </summary>
        public static void gp_WritetoRegHKLM(ref string BufferString, ref string TheKey, ref string TheKeyValue, int IValueType)
        {
            int Section;
            Section = HKEY_LOCAL_MACHINE;
            string sKeyName = BufferString;
            string sValueName = TheKey;
            object vValueSetting = TheKeyValue;
            SetKeyValue(ref Section, ref sKeyName, ref sValueName, ref vValueSetting, ref IValueType);
            TheKeyValue = Conversions.ToString(vValueSetting);
        }
        /// <summary>
        /// Packs a device I/O control code by shifting fields into place: device type in bits 16
        /// and up, access at bit 14, function at bit 2, transfer method in the low two bits.
        /// </summary>
        public static int CTL_CODE(int DeviceType, int Func, int Method, int Access)
        {
            // For FILE_DEVICE_HAL (0x101), function 0x0F and zero method and access: 0x01010000 |
            // 0x3C = 0x0101003C.
            int result = (DeviceType << 16) | (Access << 14) | (Func << 2) | Method;
            return result;
        }
        public static int ResetPocketPC()
        {
            int BytesReturned = 0;
            int IOControlCode = CTL_CODE(FILE_DEVICE_HAL, 0x0000000F, METHOD_BUFFERED, FILE_ANY_ACCESS);
            // No input or output buffers are passed, so both sizes are 0. The KernelIoControl
            // result is returned unchanged to the caller.
            int ret = KernelIoControl(IOControlCode, System.IntPtr.Zero, 0, System.IntPtr.Zero, 0, ref BytesReturned);
            return ret;
        }
    }
}
