/*
 * Writes the mouse's button assignments from the current configuration to the device and returns
 * the titles of any assignments that failed. It opens the mouse device and handles the left/right
 * buttons first: when their titles match either a swapped or a normal layout, both are written
 * with "ffffff" and the hand-switch flag is set. It then walks the six button keys in a fixed
 * order, uploads a macro for any button whose code starts with "10", and sends each code to its
 * slot. Every device call is followed by a Config.intervalSetDevice delay, and failures (negative
 * results) are collected by title.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using WelleTia.Common;
using Newtonsoft.Json;

namespace WelleTia.Common
{
    public static partial class JsonData
    {
        /// <summary>
        /// Returns the failed titles joined with commas, or an empty string when every write
        /// returned a non-negative result.
        /// </summary>
        public static string Set_MouseButton()
        {
            // The lock keeps concurrent callers from interleaving writes and macro slot numbering
            // on the device.
            lock (lockobj)
            {
                // The async body runs on the thread pool and is waited on through task.Result, so
                // the caller blocks until every write and delay has finished.
                Task<string> task = Task.Run<string>(async () =>
                {

                    // One 64-byte buffer is passed to every HidDrive call in this method.
                    byte[] bytes = new byte[64];
                    Config.SaveParam("pagebutton", "");
                    int macroIndex = 0;
                    List<string> list = new List<string>();

                    // The position in this array fixes the device slot: index i is written to slot
                    // i + 1, so left is 1, right is 2 and dpi_key is 6.
                    string[] keys = new string[]
                    {
                       "left",//鼠标左键code
                        "right", //右键code
                        "wheel_click", //滚轮code
                        "key_4",//前进code
                        "key_5",//后退code
                        "dpi_key"//dpiCode
                    };

                    HidDrive.device_open_mus(0xbda, 0xe763);
                    bool isdefault = false;
                    bool interchange = Config.Configs.Param.interchange.ToObject<bool>();
                    // With interchange on, the fixed writes happen only if left is titled as the
                    // right button and right as the left; otherwise isdefault stays false and the
                    // loop sends both from config.
                    if (interchange)
                    {
                        if ((Config.Configs.Param.left.title.ToString() == "鼠标右键" || Config.Configs.Param.left.title.ToString() == "Right") &&
                            (Config.Configs.Param.right.title.ToString() == "鼠标左键" || Config.Configs.Param.right.title.ToString() == "Left"))
                        {
                            await Task.Delay(Config.intervalSetDevice);
                            int result = HidDrive.setkeymap_mus(1, Convert.ToInt32("ffffff", 16), bytes);
                            if (result < 0)
                            {
                                list.Add("鼠标左键");
                            }
                            Console.WriteLine(string.Format("key_set: {0} {1}", result, "ffffff"));
                            await Task.Delay(Config.intervalSetDevice);
                            result = HidDrive.setkeymap_mus(2, Convert.ToInt32("ffffff", 16), bytes);
                            if (result < 0)
                            {
                                list.Add("鼠标右键");
                            }
                            Console.WriteLine(string.Format("key_set: {0} {1}", result, "ffffff"));
                            await Task.Delay(Config.intervalSetDevice);
                            // Passing 1 turns hand switching on, which is how the swap is applied
                            // instead of cross-mapping codes.
                            result = HidDrive.set_switching_hands_mus(1, bytes);
                            if (result < 0)
                            {
                                list.Add("左右键交换");
                            }
                            Console.WriteLine(string.Format("set_switching_hands_mus: {0}", result));
                            // Marks left and right as already written so the loop below skips
                            // them.
                            isdefault = true;
                        }
                    }
                    else if ((Config.Configs.Param.left.title.ToString() == "鼠标左键" || Config.Configs.Param.left.title.ToString() == "Left") &&
                        (Config.Configs.Param.right.title.ToString() == "鼠标右键" || Config.Configs.Param.right.title.ToString() == "Right"))
                    {
                        // Unswapped layout with standard titles: the same two writes, then hand
                        // switching is turned off with 0.
                        await Task.Delay(Config.intervalSetDevice);
                        int result = HidDrive.setkeymap_mus(1, Convert.ToInt32("ffffff", 16), bytes);
                        if (result < 0)
                        {
                            list.Add("鼠标左键");
                        }
                        Console.WriteLine(string.Format("key_set: {0} {1}", result, "ffffff"));
                        await Task.Delay(Config.intervalSetDevice);
                        result = HidDrive.setkeymap_mus(2, Convert.ToInt32("ffffff", 16), bytes);
                        Console.WriteLine(string.Format("key_set: {0} {1}", result, "ffffff"));
                        if (result < 0)
                        {
                            list.Add("鼠标右键");
                        }
                        await Task.Delay(Config.intervalSetDevice);
                        result = HidDrive.set_switching_hands_mus(0, bytes);
                        if (result < 0)
                        {
                            list.Add("左右键交换");
                        }
                        Console.WriteLine(string.Format("set_switching_hands_mus: {0}", result));
                        isdefault = true;
                    }
                    for (int i = 0; i < keys.Length; i++)
                    {
                        string key = keys[i];
                        // Skips slots 1 and 2 only when one of the branches above already wrote
                        // them.
                        if (isdefault && (key.Equals("left") || key.Equals("right")))
                        {
                            continue;
                        }
                        string code = Config.Configs.Param[key].code;
                        Console.WriteLine(string.Format("{0},{1}", Config.Configs.Param[key].title, Config.Configs.Param[key].code));
                        // A code equal to its default_code is sent as "ffffff", the same value
                        // used for left and right above.
                        if (Config.Configs.Param[key].code == Config.Configs.Param[key].default_code)
                        {
                            code = "ffffff";
                        }
                        // A configured macro code is replaced by the code of the uploaded macro;
                        // if no macro title matches, the configured code is sent as is.
                        if (code.StartsWith("10"))
                        {
                            // Only macro indices 0 to 3 are used; a fifth macro button is skipped
                            // entirely and nothing is sent to its slot.
                            if (macroIndex > 3)
                            {
                                continue;
                            }
                            foreach (Macro macro in mouseMacro)
                            {
                                if (macro.title == Config.Configs.Param[key].title.ToString())
                                {
                                    StringBuilder macroCodes = new StringBuilder();
                                    foreach (string line in macro.MacroInfos)
                                    {
                                        string[] fields = line.Split(' ');
                                        // Each macro line is split on spaces: field 1 with "ms"
                                        // removed is the delay, field 3 equal to "↓" means
                                        // pressed, and field 5 is the key value; a malformed line
                                        // throws here.
                                        macroCodes.Append(HidDrive.GetMacroCode(int.Parse(fields[5]), fields[3] == "↓", int.Parse(fields[1].Replace("ms", ""))));
                                    }
                                    Console.WriteLine(macroCodes.ToString());
                                    await JsonData.SetMacroToDevice(macroIndex, macroCodes.ToString());
                                    // For example macroIndex 2 gives "100277", which is sent as
                                    // its hexadecimal value.
                                    code = "10" + macroIndex.ToString().PadLeft(2, '0') + "77";
                                    await Task.Delay(Config.intervalSetDevice);
                                    macroIndex++;
                                }
                            }
                        }
                        // An empty configured code sends nothing to that slot.
                        if (!string.IsNullOrEmpty(code))
                        {
                            Console.WriteLine("send code: " + code);
                            int result = HidDrive.setkeymap_mus(i + 1, Convert.ToInt32(code, 16), bytes);
                            if (result < 0)
                            {
                                list.Add(Config.Configs.Param[key].title.ToString());
                            }
                            Console.WriteLine(string.Format("key_set: {0}", result));
                            await Task.Delay(Config.intervalSetDevice);
                        }
                    }
                    return string.Join(",", list);
                });
                // Any exception inside the task reaches the caller here wrapped in an
                // AggregateException.
                return task.Result;
            }
        }
    }
}
