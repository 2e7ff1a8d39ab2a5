/*
 * Turns a plain-text copy of the DICOM standard into C# source text on the console, in one of two
 * modes picked by the first argument. In Tags mode each data-dictionary row, with the wrapped
 * lines that precede it rejoined, becomes a documented `public const uint`, and the tags are then
 * listed as `case` labels grouped by VR. In UIDs mode each tab-separated UID row becomes a `public
 * const string`, and the UIDs are then listed by their type column. `GetValue` gives the hex
 * digits of a tag. `ReduceName` gives the identifier for a UID name.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.Text.RegularExpressions;
using System.IO;

namespace test
{
    public class ReadDICOMStandard
    {
        /// <summary>
        /// Only an 11-character "(gggg,eeee)" tag is converted. Characters 1–4 and 6–9 are joined,
        /// and wildcard x/X digits become 0. For example, "(60xx,0010)" gives "60000010". Any other
        /// length or null is returned unchanged.
        /// </summary>
        private static String GetValue(String val)
        {
            if (val != null && val.Length == 11)
            {
                val = val.Substring(1, 4) + val.Substring(6, 4);
                val = val.Replace('X', '0').Replace('x', '0');
            }
            return val;
        }

        /// <summary>
        /// Builds an identifier by keeping only letters and digits up to the first ':'. For
        /// example, "Implicit VR Little Endian: Default Transfer Syntax for DICOM" gives
        /// "ImplicitVRLittleEndian". Null gives "".
        /// </summary>
        private static String ReduceName(String name)
        {
            String rtn = "";

            if (name != null)
            {
                StringBuilder sb = new StringBuilder();

                foreach (char c in name)
                {
                    if (Char.IsLetterOrDigit(c))
                    {
                        sb.Append(c);
                    }
                    else if (c == ':')
                    {
                        break;
                    }
                }

                rtn = sb.ToString();
                // A reduced name that begins with "12lead" has that text spelled as "TwelveLead",
                // so the resulting name does not start with a digit.
                if (rtn.StartsWith("12lead"))
                {
                    rtn = rtn.Replace("12lead", "TwelveLead");
                }
            }

            return rtn;
        }

        public static void Main(String[] args)
        {
            // Exactly two arguments are required, and the second must name an existing file. If
            // the first argument matches neither "Tags" nor "UIDs" (case-insensitive), nothing is
            // printed.
            if (args.Length != 2 || !File.Exists(args[1]))
            {
                Console.WriteLine("Usage: test.exe Tags|UIDs txt-based-standard-file.txt");
                return;
            }

            if (String.Compare(args[0], "Tags", true) == 0)
            {
                // Element names are grouped by VR. Tags whose hex digits contain x/X wildcards are
                // kept apart in specialTagsByVR.
                Dictionary<String, List<String>> tagsByVR =
                    new Dictionary<string, List<string>>();
                Dictionary<String, List<String>> specialTagsByVR =
                    new Dictionary<string, List<string>>();
                // Collects the non-tag lines seen since the last tag line. In the text file, a
                // row's wrapped name or keyword fragments come before the line that carries the
                // tag, so they are merged into that tag's line when it arrives.
                List<String> pendingLines = new List<string>();
                string line;
                foreach (String item in File.ReadAllLines(args[1]))
                {
                    // A line is a dictionary row only when it begins with "(gggg,eeee)", with hex
                    // or x/X digits.
                    if (Regex.IsMatch(item, "^[(][0-9A-Fa-fxX]{4}[,][0-9A-Fa-fxX]{4}[)]",
                                      RegexOptions.Compiled))
                    {
                        line = item;

                        if (pendingLines.Count >= 2)
                        {
                            // A leading "See Note" fragment and the line after it are thrown away
                            // before the remaining fragments are merged.
                            if (pendingLines[0].Contains("See Note"))
                            {
                                pendingLines.RemoveAt(0);
                                pendingLines.RemoveAt(0);
                            }
                        }

                        if (pendingLines.Count > 0)
                        {
                            // The first fragment is split at its first space. Its first word is
                            // glued, with no space, to the fragment(s) that continue it. Any other
                            // fragment count, or a first fragment without a space, stops
                            // processing of the whole file through `break`.
                            int index = pendingLines[0].IndexOf(' ');
                            if (index >= 0 && index < pendingLines[0].Length)
                            {
                                if (pendingLines.Count == 4)
                                {
                                    // With four fragments: tag, fragment 2, fragment 3, then
                                    // (first word of 0 + fragment 1 + rest of 0).
                                    line = item + " " + pendingLines[2] + " "
                                           + pendingLines[3] + " " +
                                           pendingLines[0].Substring(0, index) +
                                           pendingLines[1] +
                                           pendingLines[0].Substring(index);

                                    pendingLines.Clear();
                                }
                                else if (pendingLines.Count == 2)
                                {
                                    // With two fragments, only the first is appended. The second
                                    // is dropped.
                                    line = item + " " + pendingLines[0];
                                    pendingLines.Clear();
                                }
                                else if (pendingLines.Count == 6)
                                {
                                    // With six fragments: fragments 3–5 follow the tag, then
                                    // fragments 1 and 2 are glued into fragment 0 after its first
                                    // word.
                                    line = item + " " + pendingLines[3] + " "
                                           + pendingLines[4] + " " +
                                           pendingLines[5] + " " +
                                           pendingLines[0].Substring(0, index) +
                                           pendingLines[1] +
                                           pendingLines[2] +
                                           pendingLines[0].Substring(index);

                                    pendingLines.Clear();
                                }
                                else if (pendingLines.Count == 5)
                                {
                                    // With five fragments, a space in fragment 2 means it belongs
                                    // to the leading group (2, 3, 4). Otherwise it is glued into
                                    // fragment 0 along with fragment 1.
                                    if (pendingLines[2].Contains(" "))
                                    {
                                        line = item + " " + pendingLines[2] + " "
                                               + pendingLines[3] + " " +
                                               pendingLines[4] + " " +
                                               pendingLines[0].Substring(0, index) +
                                               pendingLines[1] +
                                               pendingLines[0].Substring(index);
                                    }
                                    else
                                    {
                                        line = item + " " + pendingLines[3] + " "
                                               + pendingLines[4] + " " +
                                               pendingLines[0].Substring(0, index) +
                                               pendingLines[1] +
                                               pendingLines[2] +
                                               pendingLines[0].Substring(index);
                                    }

                                    pendingLines.Clear();
                                }
                                else
                                {
                                    Console.WriteLine("Do Some magic");
                                    break;
                                }
                            }
                            else
                            {
                                Console.WriteLine("Fout: {0}", item);
                                break;
                            }
                        }

                        if (line.Contains(" See Note 2 "))
                        {
                            // "See Note 2" inside a row would add three words and shift the VR and
                            // keyword positions counted from the end. Replacing it with the single
                            // word "??" keeps the counts working.
                            line = line.Replace("See Note 2", "??");
                        }

                        String[] words = line.Split(' ');
                        if (words.Length >= 4)
                        {
                            // These defaults stay in effect when no keyword can be found, for
                            // example for retired rows that end in "RET - See".
                            String element = "UnknownTag" + GetValue(words[0]);
                            String description = "Unknown Tag " + GetValue(words[0]);
                            String vr = null;

                            // The last word is the VM. If a RET/DICONDE/DICOS marker follows it,
                            // the keyword is three words from the end instead of two. For example,
                            // "(0008,0016) SOP Class UID SOPClassUID UI 1" has 7 words, so start =
                            // 4, which is "SOPClassUID".
                            int start = words.Length - 1;
                            if (String.Compare(words[start], "RET", true) == 0 ||
                                String.Compare(words[start], "DICONDE", true) == 0 ||
                                String.Compare(words[start], "DICOS", true) == 0)
                            {
                                start -= 3;
                            }
                            else
                            {
                                start -= 2;
                            }

                            if (!line.EndsWith("RET - See"))
                            {
                                // For multi-VR rows such as "... Keyword US or SS 1", start first
                                // lands on "or". It then steps back two words to the keyword, so
                                // the first listed VR ("US") is used.
                                for (; start > 0; start -= 2)
                                {
                                    if (String.Compare(words[start], "or", true) != 0)
                                    {
                                        break;
                                    }
                                }

                                if (start > 0)
                                {
                                    element = words[start];
                                    // The tag plus a space fills 12 characters, so the description
                                    // runs from index 12 up to the space before the keyword. In
                                    // the example, the keyword is at 26, so the length is 13 and
                                    // the description is "SOP Class UID".
                                    description = line.Substring(12,
                                                                 line.LastIndexOf(
                                                                     words[start]) -
                                                                 13);
                                }

                                vr = words[start + 1];
                            }

                            // Writes an XML doc comment and a constant whose value is the tag's
                            // hex from GetValue.
                            Console.WriteLine("\t\t/// <summary>{0} VR={1} {2}", words[0],
                                              vr, description);
                            Console.WriteLine("\t\t/// </summary>");
                            Console.WriteLine("\t\tpublic const uint {0} = 0x{1};",
                                              element, GetValue(words[0]));
                            Console.WriteLine();

                            // Rows with no VR, such as those ending in "RET - See", get a constant
                            // but are left out of the VR case lists.
                            if (vr != null)
                            {
                                if (words[0].Contains("X") || words[0].Contains("x"))
                                {
                                    if (!specialTagsByVR.ContainsKey(vr))
                                    {
                                        specialTagsByVR.Add(vr, new List<string>());
                                    }

                                    specialTagsByVR[vr].Add(element);
                                }
                                else
                                {
                                    if (!tagsByVR.ContainsKey(vr))
                                    {
                                        tagsByVR.Add(vr, new List<string>());
                                    }

                                    tagsByVR[vr].Add(element);
                                }
                            }
                        }
                        else
                        {
                            Console.Error.WriteLine("Fout: {0}!", line);
                        }
                    }
                    else
                    {
                        // Page headers, page footers and the table heading repeat on every page.
                        // They are skipped so they never join the fragments of a row.
                        if (!item.StartsWith("- Standard -", StringComparison.OrdinalIgnoreCase) &&
                            !Regex.IsMatch(item, "^Page [0-9]+ DICOM", RegexOptions.Compiled) &&
                            !item.StartsWith("Tag Name Keyword VR VM") &&
                            !Regex.IsMatch(item, "Data Dictionary Page [0-9]+$",
                                           RegexOptions.Compiled))
                        {
                            pendingLines.Add(item);
                        }
                    }
                }
                Console.WriteLine();
                Console.WriteLine("VRs:");
                Console.WriteLine();
                // For each VR, every tag with that VR is written as a fall-through `case Tags.X:`
                // label, followed by a single `return VRs.VR;`.
                foreach (String key in tagsByVR.Keys)
                {
                    foreach (String item in tagsByVR[key])
                    {
                        Console.WriteLine("\t\t\t\tcase Tags.{0}:", item);
                    }
                    Console.WriteLine("\t\t\t\t\treturn VRs.{0};", key);
                    Console.WriteLine();
                }
                // Wildcard tags are listed in their own block and only when there are any.
                if (specialTagsByVR.Count > 0)
                {
                    Console.WriteLine();
                    Console.WriteLine("Special VRs:");
                    foreach (String key in specialTagsByVR.Keys)
                    {
                        foreach (String item in specialTagsByVR[key])
                        {
                            Console.WriteLine("\t\t\t\tcase Tags.{0}:", item);
                        }
                        Console.WriteLine("\t\t\t\t\treturn VRs.{0};", key);
                        Console.WriteLine();
                    }
                }
            }
            else if (String.Compare(args[0], "UIDs", true) == 0)
            {
                Dictionary<String, List<String>> uidsByType =
                    new Dictionary<string, List<string>>();
                foreach (String item in File.ReadAllLines(args[1]))
                {
                    // A UID row starts with a dotted number that is followed by a tab. Lines that
                    // do not match this are ignored.
                    if (Regex.IsMatch(item, "^[0-9][0-9.]+[0-9]\t", RegexOptions.Compiled))
                    {
                        String[] words = item.Split('\t');
                        // Columns are UID, name and type. A matching row with fewer than three
                        // tab-separated fields stops reading the file.
                        if (words.Length >= 3)
                        {
                            String uid = words[0];
                            String name = words[1];
                            String type = words[2];
                            Console.WriteLine("\t\t/// <summary>{0}: {1}", type, name);
                            Console.WriteLine("\t\t/// </summary>");
                            Console.WriteLine("\t\tpublic const string {0} = \"{1}\";",
                                              ReduceName(name), uid);
                            Console.WriteLine();

                            if (!uidsByType.ContainsKey(type))
                            {
                                uidsByType.Add(type, new List<string>());
                            }

                            // ReduceName is applied again here, so the grouped list uses the same
                            // identifiers as the constants written above.
                            uidsByType[type].Add(ReduceName(name));
                        }
                        else
                        {
                            Console.WriteLine("Fout: {0}", item);
                            break;
                        }
                    }
                }
                Console.WriteLine();
                Console.WriteLine("UID Groups:");
                Console.WriteLine();
                // Each UID type is printed as a heading, followed by its `UIDs.Name,` entries.
                foreach (String key in uidsByType.Keys)
                {
                    Console.WriteLine("\t{0}:", key);
                    Console.WriteLine();
                    foreach (String item in uidsByType[key])
                    {
                        Console.WriteLine("\t\tUIDs.{0},", item);
                    }
                    Console.WriteLine();
                }
            }
        }
    }
}
