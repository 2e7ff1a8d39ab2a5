/*
 * Runs ReadDICOMStandard.Main in-process with a mode ("Tags" or "UIDs") and a text file, then
 * checks the C# source it prints. Inputs come either from the samples folder next to the test
 * binaries or from rows.txt, which Rows rewrites for each run. Run swaps both console streams for
 * string writers and puts the old ones back afterwards. Constant builds the exact text expected
 * for one tag constant, so tests can match whole blocks of output.
 */
using System;
using System.IO;
using Xunit;

// Main writes to the global console, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace test
{
    public class ReadDICOMStandardTests
    {
        /// <summary>
        /// The path is resolved against AppContext.BaseDirectory, so the sample files must be
        /// copied into a samples folder in the build output.
        /// </summary>
        private static String Sample(String name)
        {
            return Path.Combine(AppContext.BaseDirectory, "samples", name);
        }

        /// <summary>
        /// Every call writes to the same rows.txt and overwrites its earlier content. That is only
        /// sound because the assembly attribute makes the tests run one at a time. Each argument
        /// becomes one input row.
        /// </summary>
        private static String Rows(params String[] lines)
        {
            String path = Path.Combine(AppContext.BaseDirectory, "rows.txt");
            File.WriteAllLines(path, lines);
            return path;
        }

        private static (String Out, String Error) Run(params String[] args)
        {
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            // The newline is set to "\n" so WriteLine ends lines the same way on every OS,
            // matching the literal "\n" in the expected strings.
            StringWriter output = new StringWriter { NewLine = "\n" };
            StringWriter error = new StringWriter { NewLine = "\n" };
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                ReadDICOMStandard.Main(args);
            }
            finally
            {
                // Restoring in finally means a throwing Main cannot leave later tests writing into
                // this test's writers.
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
            return (output.ToString(), error.ToString());
        }

        /// <summary>
        /// For example, ("(0008,0005)", "CS", "Specific Character Set", "SpecificCharacterSet",
        /// "00080005") gives a summary line "(0008,0005) VR=CS Specific Character Set", the closing
        /// summary line, and "public const uint SpecificCharacterSet = 0x00080005;".
        /// </summary>
        private static String Constant(String tag, String vr, String description, String keyword,
                                       String value)
        {
            return "\t\t/// <summary>" + tag + " VR=" + vr + " " + description + "\n\t\t/// </summary>\n" +
                   "\t\tpublic const uint " + keyword + " = 0x" + value + ";\n";
        }

        [Fact]
        public void Tags_PrintsConstantsThenCasesByVR()
        {
            var (output, error) = Run("Tags", Sample("tags.txt"));

            Assert.Contains(Constant("(0008,0005)", "CS", "Specific Character Set", "SpecificCharacterSet",
                                     "00080005"), output);
            // The "xx" of a repeating group such as 60xx becomes 00 in the value, here 0x60000010.
            Assert.Contains(Constant("(60xx,0010)", "US", "Overlay Rows", "OverlayRows", "60000010"), output);
            // After the constants, a "VRs:" section stacks case labels for tags that share a VR
            // above a single return.
            Assert.Contains("VRs:\n\n\t\t\t\tcase Tags.SpecificCharacterSet:\n\t\t\t\tcase Tags.Modality:\n" +
                            "\t\t\t\t\treturn VRs.CS;\n", output);
            // Tags from repeating groups go last, under "Special VRs:".
            Assert.EndsWith("Special VRs:\n\t\t\t\tcase Tags.OverlayRows:\n\t\t\t\t\treturn VRs.US;\n\n", output);
            Assert.Empty(error);
        }

        [Fact]
        public void Tags_JoinsPendingLinesIntoTheNextTagRow()
        {
            // Rows that do not start with a tag are held back and joined into the next tag row.
            // Keyword pieces join with no space ("ReferencedSOPInstance" + "UID"), while
            // description pieces join with spaces. Page headers, page footers, the column header,
            // "- Standard -", "(continued)" and the "See Note 1 / of this table" lines leave no
            // trace in the results.
            String output = Run("Tags", Rows(
                "- Standard -", "Patient ID PatientID LO 1", "(continued)", "(0010,0020)",
                "ReferencedSOPInstance UI 1", "UID", "Page 12 DICOM PS3.6 - Data Dictionary",
                "Referenced SOP", "Instance UID", "(0008,1155)",
                "ReferencedSOPClass UI 1", "UID", "Referenced SOP",
                "DICOM PS3.6 - Data Dictionary Page 13", "Class", "UID", "(0008,1150)",
                "PurposeOfReference SQ 1", "Code", "Sequence", "Purpose of Reference",
                "Tag Name Keyword VR VM", "Code Sequence", "(0040,A170)",
                "CTDIPhantom SQ 1", "Type", "CodeSequence", "CTDI Phantom", "Type Code", "Sequence",
                "(0018,9346)",
                "See Note 1", "of this table", "(0018,0010) Contrast/Bolus Agent ContrastBolusAgent LO 1")).Out;

            Assert.Contains(Constant("(0010,0020)", "LO", "Patient ID", "PatientID", "00100020"), output);
            Assert.Contains(Constant("(0008,1155)", "UI", "Referenced SOP Instance UID",
                                     "ReferencedSOPInstanceUID", "00081155"), output);
            Assert.Contains(Constant("(0008,1150)", "UI", "Referenced SOP Class UID", "ReferencedSOPClassUID",
                                     "00081150"), output);
            Assert.Contains(Constant("(0040,A170)", "SQ", "Purpose of Reference Code Sequence",
                                     "PurposeOfReferenceCodeSequence", "0040A170"), output);
            Assert.Contains(Constant("(0018,9346)", "SQ", "CTDI Phantom Type Code Sequence",
                                     "CTDIPhantomTypeCodeSequence", "00189346"), output);
            Assert.Contains(Constant("(0018,0010)", "LO", "Contrast/Bolus Agent", "ContrastBolusAgent",
                                     "00180010"), output);
        }

        [Fact]
        public void Tags_ReadsKeywordAndVRFromTheEndOfTheRow()
        {
            // The keyword and VR are taken from the end of the row, skipping the VM and trailing
            // markers such as RET, DICONDE and DICOS.
            String output = Run("Tags", Rows(
                "(0028,0040) Image Format ImageFormat CS 1 RET",
                "(0014,0030) Material Thickness MaterialThickness DS 1-n DICONDE",
                "(4010,0001) Low Energy Detectors LowEnergyDetectors CS 1 DICOS",
                "(0028,0106) Smallest Image Pixel Value SmallestImagePixelValue US or SS 1",
                "(FFFE,E00D) Item Delimitation Item ItemDelimitationItem See Note 2 1",
                "(0028,0005) Image Dimensions ImageDimensions US 1 RET - See")).Out;

            Assert.Contains(Constant("(0028,0040)", "CS", "Image Format", "ImageFormat", "00280040"), output);
            Assert.Contains(Constant("(0014,0030)", "DS", "Material Thickness", "MaterialThickness",
                                     "00140030"), output);
            Assert.Contains(Constant("(4010,0001)", "CS", "Low Energy Detectors", "LowEnergyDetectors",
                                     "40100001"), output);
            // "US or SS" keeps only the first VR.
            Assert.Contains(Constant("(0028,0106)", "US", "Smallest Image Pixel Value",
                                     "SmallestImagePixelValue", "00280106"), output);
            // A VR given as "See Note 2" is written as "??".
            Assert.Contains(Constant("(FFFE,E00D)", "??", "Item Delimitation Item", "ItemDelimitationItem",
                                     "FFFEE00D"), output);
            // A row ending "RET - See" yields an empty VR, and the tag gets the name "Unknown Tag"
            // plus its hex value.
            Assert.Contains(Constant("(0028,0005)", "", "Unknown Tag 00280005", "UnknownTag00280005",
                                     "00280005"), output);
            // A tag with an empty VR gets a constant but no case label.
            Assert.DoesNotContain("case Tags.UnknownTag00280005:", output);
        }

        [Fact]
        public void Tags_ReportsRowsItCannotRead()
        {
            String row = "(0008,0070) Manufacturer Manufacturer LO 1";

            // A row of fewer than four words is reported and the scan goes on.
            var (output, error) = Run("Tags", Rows("(0008,0005) CS 1", row));
            // This report goes to standard error and ends with "!".
            Assert.Equal("Fout: (0008,0005) CS 1!\n", error);
            Assert.Contains("public const uint Manufacturer = 0x00080070;", output);

            // A pending block that opens without a space, or of an unknown size, stops the scan.
            output = Run("Tags", Rows("Orphan", row)).Out;
            // Here the report goes to standard output, has no "!", and names the tag row that
            // closed the pending block.
            Assert.StartsWith("Fout: " + row + "\n", output);
            Assert.DoesNotContain("public const uint", output);

            output = Run("Tags", Rows("Name One", "Name Two", "Name Three", row)).Out;
            // Three pending lines are not a handled size, so only this message is printed and no
            // constants follow.
            Assert.StartsWith("Do Some magic\n", output);
            Assert.DoesNotContain("public const uint", output);
        }

        [Fact]
        public void UIDs_PrintsConstantsThenGroupsByType()
        {
            // The UID file has tab-separated columns: value, name and type. The header row "UID
            // Value" is not emitted.
            String output = Run("UIDs", Sample("uids.txt")).Out;

            // The summary reads "type: name". The keyword keeps only the text before the colon in
            // the name, so ImplicitVRLittleEndian drops ": Default Transfer Syntax for DICOM".
            Assert.Contains("\t\t/// <summary>Transfer Syntax: Implicit VR Little Endian: Default Transfer " +
                            "Syntax for DICOM\n\t\t/// </summary>\n" +
                            "\t\tpublic const string ImplicitVRLittleEndian = \"1.2.840.10008.1.2\";\n", output);
            Assert.Contains("public const string TwelveLeadECGWaveformStorage = \"1.2.840.10008.5.1.4.1.1.9.1.1\";",
                            output);
            Assert.DoesNotContain("UID Value", output);
            // The UIDs are then listed again, grouped under each type heading.
            Assert.EndsWith("UID Groups:\n\n\tSOP Class:\n\n\t\tUIDs.VerificationSOPClass,\n" +
                            "\t\tUIDs.TwelveLeadECGWaveformStorage,\n\n\tTransfer Syntax:\n\n" +
                            "\t\tUIDs.ImplicitVRLittleEndian,\n\t\tUIDs.ExplicitVRLittleEndian,\n\n", output);
        }

        [Fact]
        public void UIDs_StopsAtARowOfFewerThanThreeColumns()
        {
            String output = Run("UIDs", Rows("1.2.840.10008.1.2.4.50\tJPEG Baseline (Process 1)",
                                             "1.2.840.10008.1.2.5\tRLE Lossless\tTransfer Syntax")).Out;

            // A two-column row is reported on standard output and ends the scan, so the valid row
            // after it is never emitted.
            Assert.StartsWith("Fout: 1.2.840.10008.1.2.4.50\tJPEG Baseline (Process 1)\n", output);
            Assert.DoesNotContain("RLELossless", output);
        }

        [Fact]
        public void WrongArgumentCountOrMissingFilePrintsUsage()
        {
            // Both zero arguments and a file that does not exist print the same usage line to
            // standard output.
            foreach (String[] args in new[] { new String[0], new[] { "Tags", "no-such-file.txt" } })
            {
                Assert.Equal("Usage: test.exe Tags|UIDs txt-based-standard-file.txt\n", Run(args).Out);
            }
        }
    }
}
