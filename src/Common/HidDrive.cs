/*
 * Declares the native HID library calls for a mouse and its wireless dongle, and builds the hex
 * strings the device takes for key and macro steps. The imported calls use Cdecl and take no
 * device handle, so a device is opened first through OpenMouse, OpenDongle or
 * device_open_hardwareid. Setters write a reply into a byte array the caller supplies, and getters
 * fill Int32 arrays or structs passed by out. GetHidCode looks up a Keys value in _hidStandScan
 * and adds a press flag and modifier bits; GetMacroCode reuses it and appends a two-byte delay.
 * Dongle lookup lists up to seven devices with get_device_list and takes the first whose product
 * string contains "dongle".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace WelleTia.Common
{
	public class HidDrive
	{
		/// <summary>
		/// Pack = 1 lays the fields out back to back with no padding, so the native struct must
		/// match byte for byte. Reports is marshalled as exactly 20 inline entries, so a managed
		/// array of any other length fails to marshal.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct HID_DEVICE_CONFIG
		{
			public ushort Vid;
			public ushort Pid;
			public ushort UsagePage;
			public ushort UsageTlc;
			public byte ReportNumber;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public HID_REPORRID_INFO[] Reports;
		}

		public enum HID_P_TYPE
		{
			Hid_Input = 0,
			Hid_Output = 1,
			Hid_Feature = 2,
		}

		/// <summary>
		/// Packed to 9 bytes with no padding between fields: a byte, two ushorts and an Int32.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct HID_REPORRID_INFO
		{
			public byte ReportID;

			public ushort Usage;

			public ushort ReportSize;

			public Int32 inOutFeature;
		}

		/// <summary>
		/// get_device_list fills these entries. The IntPtr fields point to native strings, which
		/// DongleExists and OpenDongle read as UTF-16. An entry whose hardware_id is zero counts as
		/// empty.
		/// </summary>
		public struct List_Dev
		{
			public IntPtr hardware_id;
			public Int32 vendor_id;
			public Int32 product_id;
			public Int32 revision;
			public IntPtr serial_number;
			public IntPtr manufacturer_string;
			public IntPtr product_string;
			public Int32 usagePage;
			public Int32 usage;
		}

		/// <summary>
		/// OpenMouse treats a return value of 0 as success.
		/// </summary>
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 device_open_mus(Int32 vid, Int32 pid);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 seteffect_mode_mus(Int32 mode);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 seteffect_brightness_mus(Int32 brightness);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 seteffect_speed_mus(Int32 speed);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 seteffect_color1_mus(Int32 color);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 reset_mus();

		/// <summary>
		/// As with the other setters that take ack, the caller allocates the byte array and the
		/// library writes its reply into it.
		/// </summary>
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 set_usbreport_rate_mus(Int32 rate, [Out]Byte[] ack);

		/// <summary>
		/// Int32 arrays are blittable and pinned for the call, so values the native side writes
		/// land in the caller's array even without [Out].
		/// </summary>
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_usbreport_rate_mus(Int32[] rate);

		//macro
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 getmacrocount_mus();

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 macroreset_mus();

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 getmacrobuffersize_mus();

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 getmacrobuffer_mus(Int32 macro_index, Int32 offset, Int32 getlen, [In, Out] Int32[] buff);

		/// <summary>
		/// Per CharSet.Ansi, data is marshalled as an ANSI string.
		/// </summary>
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 setmacro_mus(Int32 macro_index, Int32 offset, Int32 length, string data, [Out]Byte[] ack);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 setdpi_mus(string dpi, [Out]Byte[] ack);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 getdpi_mus([In, Out] Int32[] arr);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 setkeymap_mus(Int32 keyindex, Int32 keycode, [Out]Byte[] ack);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 getkeymap_mus(Int32[] keymaps);

		/// <summary>
		/// The struct is copied back on return, including its fixed-size inline byte arrays.
		/// </summary>
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_device_info_mus(out Dev_info info);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_light_effect_mus(out Light_effect light);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 set_sleeptime_mus(Int32 sleeptime, [Out]Byte[] ack);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_sleeptime_mus();

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 set_switching_hands_mus(Int32 par, [Out]Byte[] ack);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_switching_hands_mus();

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 set_flash_mus(string data, [Out]Byte[] ack);

		/// <summary>
		/// Returns a raw pointer, which the caller must marshal itself.
		/// </summary>
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr get_flash_mus();

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_protocol_version(Int32[] version);

		/// <summary>
		/// Unlike most imports here, this one does not set SetLastError.
		/// </summary>
		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_dll_version(byte[] arr);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 device_close_mus();

		/// <summary>
		/// There is no StructLayout attribute, but C# structs default to sequential layout, so the
		/// field order must match the native struct. Firmware_Version is marshalled as 4 inline
		/// bytes and SN as 7.
		/// </summary>
		public struct Dev_info
		{
			public Int32 vid;
			public Int32 pid;
			public Int32 usage_page;
			public Int32 usage;
			public int revison;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] Firmware_Version;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
			public byte[] SN;
			public byte Battery;
			public byte workmode;
		}

		/// <summary>
		/// Each setting comes as a triple: its current value, then its minimum and maximum.
		/// </summary>
		public struct Light_effect
		{
			public Int32 brightness;
			public Int32 brightness_min;
			public Int32 brightness_max;
			public Int32 mode;
			public Int32 mode_min;
			public Int32 mode_max;
			public Int32 speed;
			public Int32 speed_min;
			public Int32 speed_max;
			public Int32 color;
			public Int32 color_min;
			public Int32 color_max;
		}

		/// <summary>
		/// Returns the hex string for a Windows Forms key code, or an empty string when the key has
		/// no entry in _hidStandScan. Example: Keys.A (65) gives 000400. With press it becomes
		/// 008400, and adding lControl and lShift gives 050384.
		/// </summary>
		public static string GetHidCode(int key,
	   bool press = false,
	   bool lControl = false,
	   bool lShift = false,
	   bool lAlt = false,
	   bool lWin = false,
	   bool rControl = false,
	   bool rShift = false,
	   bool rAlt = false,
	   bool rWin = false)
		{
			var kk = (Keys)key;
			if (_hidStandScan.ContainsKey(kk))
			{
				var value = _hidStandScan[kk];
				if (press)
				{
					// Press sets the top bit of the middle byte and leaves the first and last
					// bytes as the table has them.
					var tt = Convert.ToByte(value.Substring(2, 2), 16);
					tt = (byte)(tt | 0x80);
					value = value.Substring(0, 2) + tt.ToString("X2") + value.Substring(4, 2);
				}

				Int32 control1 = 0;
				// k is taken after the press step, so the 0x80 flag survives when the modifier
				// branches rebuild value.
				var k = value.Substring(2, 2);
				// Each flag ORs one bit into control1 and rebuilds value as 05, then control1,
				// then the key byte. This drops the table's last byte and moves the key to the
				// end. Left Control, Shift, Alt and Win take bits 0 to 3; the right ones take bits
				// 4 to 7 in the same order. Because value is rebuilt after every flag, the final
				// string carries all bits set so far.
				if (lControl)
				{
					control1 |= 1;
					value = string.Format("05{0:X2}{1}", control1, k);
				}

				if (rControl)
				{
					control1 |= 1 << 4;
					value = string.Format("05{0:X2}{1}", control1, k);
				}

				if (lShift)
				{
					control1 |= 1 << 1;
					value = string.Format("05{0:X2}{1}", control1, k);
				}

				if (rShift)
				{
					control1 |= 1 << 5;
					value = string.Format("05{0:X2}{1}", control1, k);
				}

				if (lAlt)
				{
					control1 |= 1 << 2;
					value = string.Format("05{0:X2}{1}", control1, k);
				}

				if (rAlt)
				{
					control1 |= 1 << 6;
					value = string.Format("05{0:X2}{1}", control1, k);
				}

				if (lWin)
				{
					control1 |= 1 << 3;
					value = string.Format("05{0:X2}{1}", control1, k);
				}

				if (rWin)
				{
					control1 |= 1 << 7;
					value = string.Format("05{0:X2}{1}", control1, k);
				}

				return value;
			}

			// An unmapped key gives an empty string, which GetMacroCode checks before appending
			// the delay.
			return "";
		}

		/// <summary>
		/// Builds one macro step: a three-byte key code followed by the delay ms as two bytes, low
		/// byte first, for ten hex characters in all. Example: ms = 300 gives "12c", padded to
		/// "012c", then "2c" and "01" are appended.
		/// </summary>
		public static string GetMacroCode(int key, bool press, int ms)
		{
			string result;
			// Convert.ToString gives lowercase hex. The two slices below hold the low and high
			// bytes only while ms is 0 to 65535. Larger or negative values give more than four
			// digits and the slices no longer line up.
			var msb = Convert.ToString(ms, 16).PadLeft(4, '0');
			// These cases are the Keys values of the modifier keys: LWin 91, RWin 92, LShiftKey
			// 160, RShiftKey 161, LControlKey 162, RControlKey 163, LMenu 164 and RMenu 165.
			// Handling them here puts the press flag 80 in the last byte. GetHidCode would set it
			// in the middle byte instead, giving 018800 for a pressed LWin.
			switch (key)
			{
				case 91:
					if (press)
					{
						result = "010880";
						break;
					}
					result = "010800";
					break;
				case 92:
					if (press)
					{
						result = "018080";
						break;
					}
					result = "018000";
					break;
				case 160:
					if (press)
					{
						result = "010280";
						break;
					}
					result = "010200";
					break;
				case 161:
					if (press)
					{
						result = "012080";
						break;
					}
					result = "012000";
					break;
				case 162:
					if (press)
					{
						result = "010180";
						break;
					}
					result = "010100";
					break;
				case 163:
					if (press)
					{
						result = "011080";
						break;
					}
					result = "011000";
					break;
				case 164:
					if (press)
					{
						result = "010480";
						break;
					}
					result = "010400";
					break;
				case 165:
					if (press)
					{
						result = "014080";
						break;
					}
					result = "014000";
					break;
				default:
					// No modifier flags are passed, so the result keeps the table's byte layout
					// apart from the press bit.
					result = HidDrive.GetHidCode(key, press, false, false, false, false, false, false, false, false);
					break;
			}

			// When GetHidCode found no key, result is empty and no delay is appended, so the
			// caller gets an empty string.
			if (!string.IsNullOrWhiteSpace(result))
			{
				result += msb.Substring(2, 2);
				result += msb.Substring(0, 2);
			}

			return result;
		}

		/// <summary>
		/// Each value is six hex digits. The first byte is 01 for the modifier keys and 00
		/// otherwise, the key code sits in the middle byte, and the last byte is 00. Keys.None has
		/// an entry, so it returns 000000 rather than an empty string.
		/// </summary>
		private static readonly Dictionary<Keys, string> _hidStandScan = new Dictionary<Keys, string>
		{
			{Keys.None,"000000"},
			{Keys.A,"000400"},
			{Keys.B,"000500"},
			{Keys.C,"000600"},
			{Keys.D,"000700"},
			{Keys.E,"000800"},
			{Keys.F,"000900"},
			{Keys.G,"000A00"},
			{Keys.H,"000B00"},
			{Keys.I,"000C00"},
			{Keys.J,"000D00"},
			{Keys.K,"000E00"},
			{Keys.L,"000F00"},
			{Keys.M,"001000"},
			{Keys.N,"001100"},
			{Keys.O,"001200"},
			{Keys.P,"001300"},
			{Keys.Q,"001400"},
			{Keys.R,"001500"},
			{Keys.S,"001600"},
			{Keys.T,"001700"},
			{Keys.U,"001800"},
			{Keys.V,"001900"},
			{Keys.W,"001A00"},
			{Keys.X,"001B00"},
			{Keys.Y,"001C00"},
			{Keys.Z,"001D00"},
			{Keys.D1,"001E00"},
			{Keys.D2,"001F00"},
			{Keys.D3,"002000"},
			{Keys.D4,"002100"},
			{Keys.D5,"002200"},
			{Keys.D6,"002300"},
			{Keys.D7,"002400"},
			{Keys.D8,"002500"},
			{Keys.D9,"002600"},
			{Keys.D0,"002700"},
			{Keys.Return,"002800"},
			{Keys.Escape,"002900"},
			{Keys.Back,"002A00"},
			{Keys.Tab,"002B00"},
			{Keys.Space,"002C00"},
			{Keys.OemMinus,"002D00"},
			{Keys.Oemplus,"002E00"},
			{Keys.OemOpenBrackets,"002F00"},
			{Keys.OemCloseBrackets,"003000"},
			{Keys.OemPipe,"003100"},
			{Keys.Oemtilde,"003500"},
			{Keys.OemSemicolon,"003300"},
			{Keys.OemQuotes,"003400"},
			{Keys.Oemcomma,"003600"},
			{Keys.OemPeriod,"003700"},
			{Keys.OemQuestion,"003800"},
			{Keys.Capital,"003900"},
			{Keys.F1,"003A00"},
			{Keys.F2,"003B00"},
			{Keys.F3,"003C00"},
			{Keys.F4,"003D00"},
			{Keys.F5,"003E00"},
			{Keys.F6,"003F00"},
			{Keys.F7,"004000"},
			{Keys.F8,"004100"},
			{Keys.F9,"004200"},
			{Keys.F10,"004300"},
			{Keys.F11,"004400"},
			{Keys.F12,"004500"},
			{Keys.Snapshot,"004600"},
			{Keys.Scroll,"004700"},
			{Keys.Pause,"004800"},
			{Keys.Insert,"004900"},
			{Keys.Home,"004A00"},
			{Keys.Prior,"004B00"},
			{Keys.Delete,"004C00"},
			{Keys.End,"004D00"},
			{Keys.Next,"004E00"},
			{Keys.Right,"004F00"},
			{Keys.Left,"005000"},
			{Keys.Down,"005100"},
			{Keys.Up,"005200"},
			{Keys.NumLock,"005300"},
			{Keys.Divide,"005400"},
			{Keys.Multiply,"005500"},
			{Keys.Subtract,"005600"},
			{Keys.Add,"005700"},
			{Keys.NumPad1,"005900"},
			{Keys.NumPad2,"005A00"},
			{Keys.NumPad3,"005B00"},
			{Keys.NumPad4,"005C00"},
			{Keys.NumPad5,"005D00"},
			{Keys.NumPad6,"005E00"},
			{Keys.NumPad7,"005F00"},
			{Keys.NumPad8,"006000"},
			{Keys.NumPad9,"006100"},
			{Keys.NumPad0,"006200"},
			{Keys.Decimal,"006300"},
			{Keys.Apps,"006500"},
			{Keys.F13,"006800"},
			{Keys.F14,"006900"},
			{Keys.F15,"006A00"},
			{Keys.F16,"006B00"},
			{Keys.F17,"006C00"},
			{Keys.F18,"006D00"},
			{Keys.F19,"006E00"},
			{Keys.F20,"006F00"},
			{Keys.F21,"007000"},
			{Keys.F22,"007100"},
			{Keys.F23,"007200"},
			{Keys.F24,"007300"},
			{Keys.Execute,"007400"},
			{Keys.Help,"007500"},
			{Keys.Select,"007700"},
			{Keys.VolumeUp,"008000"},
			{Keys.VolumeDown,"008100"},
			{Keys.Cancel,"009B00"},
			{Keys.Clear,"009C00"},
			{Keys.Separator,"009F00"},
			{Keys.LControlKey,"010100"},
			{Keys.LShiftKey,"010200"},
			{Keys.LMenu,"010400"},
			{Keys.LWin,"010800"},
			{Keys.RControlKey,"011000"},
			{Keys.RShiftKey,"012000"},
			{Keys.RMenu,"014000"},
			{Keys.RWin,"018000"},
		};
		//hid媒体按键扫描码
		private static Dictionary<int, byte[]> _hidMediaScan = new Dictionary<int, byte[]>
		{
			{1,new byte[]{0x01,0x21,0x02}},
			{2,new byte[]{0x01,0xCD,0x00}},
			{3,new byte[]{0x01,0xE9,0x00}},
			{4,new byte[]{0x01,0xEA,0x00}},
			{5,new byte[]{0x01,0xE2,0x00}}
		};

		//鼠标按键扫描码
		private static Dictionary<int, byte[]> _hidMouseScan = new Dictionary<int, byte[]>
		{
			{1,new byte[]{0x03,0x01,0x00}},
			{2,new byte[]{0x03,0x02,0x00}},
			{3,new byte[]{0x03,0x04,0x00}},
			{4,new byte[]{0x03,0x08,0x00}},
			{5,new byte[]{0x03,0x10,0x00}}
		};

		//开启和关闭热插拔
		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void set_hotplug_cb(Int32 vid, HotplugCallback callbackFunc);

		/// <summary>
		/// Native code calls back through this delegate, so the managed instance must stay
		/// referenced while it is registered, or the garbage collector may reclaim it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void HotplugCallback(StringBuilder data);

		//新增接口
		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 set_ack_timeout(Int32 timeout);

		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_hid_count(Int32 vid, Int32 pid);

		/// <summary>
		/// devlist is filled in place. The callers here pass a seven-element array and ignore the
		/// return value.
		/// </summary>
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_device_list(Int32 vid, Int32 pid, Int32 usagePage, Int32 usage, [Out, In] List_Dev[] devlist);

		/// <summary>
		/// Takes the hardware_id pointer of a List_Dev entry; OpenDongle treats a return value of 0
		/// as success.
		/// </summary>
		[DllImport("USBHID.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 device_open_hardwareid(IntPtr hardwareid);

		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_wireless_status();

		/// <summary>
		/// First searches with usage page 65440 and usage 2, then retries with 0 and 0. The
		/// overload passes these values straight to get_device_list. devVer holds a parsed version
		/// only when the result is true.
		/// </summary>
		public static bool DongleExists(out string devVer)
		{
			bool ok = DongleExists(0xBDA, 0xE863, 65440, 2, out devVer);
			if (!ok)
			{
				ok = DongleExists(0xBDA, 0xE863, 0, 0, out devVer);
			}

			return ok;
		}

		private static bool DongleExists(Int32 vid, Int32 pid, Int32 usagePage, Int32 usage, out string devVer)
		{
			// Only seven entries are examined. Entries the library leaves unfilled keep a zero
			// hardware_id and are skipped.
			var arr = new List_Dev[7];
			get_device_list(vid, pid, usagePage, usage, arr);
			devVer = "";
			foreach (var item in arr)
			{
				if (item.hardware_id == IntPtr.Zero)
				{
					continue;
				}

				// Lowercasing makes the "dongle" match case-insensitive.
				string duct = Marshal.PtrToStringUni(item.product_string).ToLower();
				if (duct.Contains("dongle"))
				{
					devVer = Marshal.PtrToStringUni(item.serial_number).ToLower();
					int n = devVer.IndexOf("_v");
					if (n == -1)
					{
						devVer = "1.0.0.0";
					}
					else
					{
						devVer = devVer.Substring(n + 2);
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Opens directly by vendor and product id, with a different pid than the dongle. Returns
		/// true when the native call returns 0.
		/// </summary>
		public static bool OpenMouse()
		{
			int vid = 0xBDA;
			int pid = 0xE763;
			return device_open_mus(vid, pid) == 0;
		}

		/// <summary>
		/// Uses the same filter as DongleExists, but only the first usage pair and no 0/0 retry.
		/// Opens the first matching entry by its hardware_id and returns false when none matches.
		/// </summary>
		public static bool OpenDongle()
		{
			int vid = 0xBDA;
			int pid = 0xE863;
			int usagePage = 65440;
			int usage = 2;
			var arr = new List_Dev[7];
			get_device_list(vid, pid, usagePage, usage, arr);
			foreach (var item in arr)
			{
				if (item.hardware_id == IntPtr.Zero)
				{
					continue;
				}

				string duct = Marshal.PtrToStringUni(item.product_string).ToLower();
				if (duct.Contains("dongle"))
				{
					return device_open_hardwareid(item.hardware_id) == 0;
				}
			}

			return false;
		}

		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 set_wireless_status_callback(Int32 vid, Int32 pid, Int32 usagePage, Int32 usage, callback_t callbackFunc);

		/// <summary>
		/// Registers cb for wireless status changes, using the same ids OpenDongle searches with.
		/// cb must stay referenced while registered, for the same reason as other native callbacks.
		/// </summary>
		public static int set_wireless_cb(callback_t cb)
		{
			int vid = 0xbda;
			int pid = 0xe863;
			int usagePage = 65440;
			int usage = 2;
			return set_wireless_status_callback(vid, pid, usagePage, usage, cb);
		}

		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_status();

		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 set_debounce_time_mus(Int32 debouncetime, [Out]Byte[] ack);

		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 get_debounce_time_mus(Int32[] arr);

		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 setlod_mus(string lod, [Out]Byte[] ack);

		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 getlod_mus([In, Out] Int32[] arr);

		/// <summary>
		/// Receives a single Int32 status from native code through set_wireless_status_callback.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void callback_t(Int32 status);

		[DllImport("USBHID.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern Int32 set_key_message_callback(Int32 vid, callback_msg callbackFunc);

		/// <summary>
		/// Registers for the messages the mouse's buttons send to the PC (run a program, open a web
		/// address, paste preset text). cb must stay referenced while registered.
		/// </summary>
		public static int set_msg_cb(callback_msg cb)
		{
			// Only the vendor id is passed here, whereas set_wireless_cb also passes pid, usage
			// page and usage.
			return set_key_message_callback(0xbda, cb);
		}

		/// <summary>
		/// A 3-byte message from the mouse, for example 06 11 00.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void callback_msg([MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] msg);
	}
}
