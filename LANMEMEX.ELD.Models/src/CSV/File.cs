/*
 * Parses the text of an ELD output file into typed line objects, validates it, and converts it
 * into an EROD record. The constructor only stores the text. ParseFile splits Body on the detected
 * line break and walks the lines once, using section header lookups from the validation repository
 * to pick a line class for each row. Validate can check the device certificate through the vendor
 * repository, then parses and collects file-level, checksum, per-line and cross-reference messages
 * for SetErrors, which sets ValidationStatus. ToEROD and ToSavableEROD validate first when needed,
 * and FixELDOutputFile is a standalone static rewrite of all check values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using LANMEMEX.ELD.Models.Lookups;
using LANMEMEX.ELD.Models.Interfaces;

namespace LANMEMEX.ELD.Models.CSV
{
    /// <summary>
    /// Lines and Errors stay null until ParseFile or Validate runs, and ValidationStatus stays
    /// NotValidated until Validate or SetErrors runs.
    /// </summary>
    public class File
    {

        /// <summary>
        /// Section header lookup entries: Key is the header text as matched against file lines, and
        /// Description holds the integer value of the matching SectionHeaderValues member. It is
        /// set in ParseFile, so IsSectionHeader and CheckSectionHeader work only once that call has
        /// loaded it.
        /// </summary>
        private IEnumerable<GenericLookupValue> sections { get; set; }


        /// <summary>
        /// True when the normalized line equals a section header key; the file header block uses it
        /// to stop before the next section.
        /// </summary>
        private bool IsSectionHeader(string val)
        {
            // Strips outer whitespace, any trailing quotes and commas, then one leading quote, so
            // a row like "X",, compares as X.
            val = val.Trim().TrimEnd('\"', ',').TrimStart('\"').Trim();
            return sections.Select(x => x.Key).Contains(val);
        }

        /// <summary>
        /// Returns None for any text that is not a key, including blank lines. For a key, it parses
        /// the entry's Description as an integer and casts it to SectionHeaderValues. Single throws
        /// if two entries share the key, and Convert throws if the Description is not numeric.
        /// </summary>
        private SectionHeaderValues CheckSectionHeader(string val)
        {
            // Must normalize exactly as IsSectionHeader does, or the two checks could disagree
            // about the same line.
            val = val.Trim().TrimEnd('\"', ',').TrimStart('\"').Trim();
            return sections.Select(x => x.Key).Contains(val) ?
                (SectionHeaderValues)Convert.ToInt32(sections.Where(x => x.Key == val).Select(x => x.Description).Single()) :
                SectionHeaderValues.None;
        }

        private int ConsumeEmptyLines(int i, string[] lines)
        {
            var c = 0;
            while (i < lines.Length && string.IsNullOrWhiteSpace(lines[i]))
            {
                Lines[i] = new EmptyLine(lines[i], i + 1, _val);
                i++;
                c++;
            }
            return c;
        }

        /// <summary>
        /// Swaps a newly built typed line for an EmptyLine with the same number when its text is
        /// blank, so a blank row in the header block is not parsed as header data.
        /// </summary>
        private FileLine CheckEmptyLine(FileLine line, IValidationRepository _val)
        {
            if (string.IsNullOrWhiteSpace(line.Text))
            {
                return new EmptyLine(line.Text, line.LineNumber, _val);
            }
            else
            {
                return line;
            }
        }

        /// <summary>
        /// Picks the most frequent line break. Any run of CR and LF characters containing at least
        /// one CR is tried first: for "a\r\nb\r\nc" both runs are "\r\n", so that is returned. Only
        /// when the body has no CR is the most frequent run of LFs used, and with no breaks at all
        /// the result is null. On a tie the run seen first wins, because GroupBy keeps first-seen
        /// order and OrderByDescending is stable.
        /// </summary>
        private static string FindDelimInUse(string body)
        {
            var d = VALID_DELIMS_PRESENT.Matches(body).Cast<Match>().Select(x => x.Value).GroupBy(x => x).OrderByDescending(x => x.Count()).Select(x => x.Key).FirstOrDefault();
            if (string.IsNullOrEmpty(d))
            {
                d = LINE_BREAK_DELIM.Matches(body).Cast<Match>().Select(x => x.Value).GroupBy(x => x).OrderByDescending(x => x.Count()).Select(x => x.Key).FirstOrDefault();
            }
            return d;
        }

        /// <summary>
        /// Any run of CR or LF characters; used only when the body contains no CR.
        /// </summary>
        private static Regex LINE_BREAK_DELIM = new Regex(@"[\n\r]+", RegexOptions.Compiled);
        /// <summary>
        /// Optional LFs, a CR, then any mix of CR and LF, matched greedily, so "\r\n\r\n" counts as
        /// one run.
        /// </summary>
        private static Regex VALID_DELIMS_PRESENT = new Regex(@"\n*\r[\r\n]*", RegexOptions.Compiled);
        /// <summary>
        /// Mixed into the file check value after the summed line values pass through
        /// Helper.RotateBytesLeft; shared by Validate, CalculateFileDataCheck and FixELDOutputFile.
        /// </summary>
        private const ushort FILE_DATA_CHECK_XOR_VALUE = 0x969C;
        /// <summary>
        /// Mixed into each recomputed line check byte in FixELDOutputFile.
        /// </summary>
        private const byte LINE_DATA_CHECK_XOR_VALUE = 0x96;
        /// <summary>
        /// Source of lookups, error messages and line definitions; it is also passed to every line
        /// object that is created.
        /// </summary>
        private IValidationRepository _val;
        /// <summary>
        /// Read only by Validate for the certificate check; FromPath leaves it null unless one is
        /// passed.
        /// </summary>
        private IVendorRepository _vendors;

        
        /// <summary>
        /// Only stores the inputs and marks the file NotValidated; nothing is parsed until
        /// ParseFile or Validate is called.
        /// </summary>
        public File(string contents, string fileName, FileVersion version, IValidationRepository val, IVendorRepository vendors)
        {
            _val = val;
            _vendors = vendors;

            Body = contents;
            Filename = fileName;
            Version = version;
            ValidationStatus = ValidationStatus.NotValidated;

        }

        /// <summary>
        /// Rebuilds Lines from Body with one entry per physical line, so Lines[i] has LineNumber i
        /// + 1. A section header switches the parser to that section's line class until the next
        /// header.
        /// </summary>
        public void ParseFile()
        {
            // extract the body of the file into lines (split by \r returns...)
            var delimInUse = FindDelimInUse(Body);
            // Every occurrence of the chosen break becomes a single CR before splitting. Example:
            // with "\r\n" in use, "A\r\n\r\nB" becomes "A\r\rB" and splits into A, an empty string
            // and B. With no break found, the whole body is one line.
            var lines = string.IsNullOrEmpty(delimInUse) ? Body.Split('\r') : Body.Replace(delimInUse, "\r").Split('\r');


            // Sized from the split so every index gets written; the section cases advance i
            // themselves, and the loop's i++ then moves past the last line they handled.
            Lines = new FileLine[lines.Length];
            sections = _val.GetGenericLookupValues(Lookups.LookupSet.SectionHeader);

            for (var i = 0; i < lines.Length; i++)
            {

                // A non-header line reaches the default case only when no section consumed it.
                // This happens before the first header or after the seventh file header line.
                switch (CheckSectionHeader(lines[i]))
                {
                    case SectionHeaderValues.ELDFileSectionHeader:

                        // The file header section takes up to seven lines in a fixed order:
                        // driver, co-driver, CMV, carrier, shipping, location, ELD info. Each step
                        // advances i; if that index is past the end or is a section header, i
                        // steps back so the loop's i++ lands on it. Example: with the header at
                        // index 0 and a section header at 3, indexes 1 and 2 become driver and
                        // co-driver, and the loop resumes at 3.
                        Lines[i] = CheckEmptyLine(new SectionHeaderLine(lines[i], i + 1, _val),_val);

                        // Extract Header Line(s), one at a time until end of File or Next Section header
                        if (++i < lines.Length && !IsSectionHeader(lines[i])) 
                            Lines[i] = CheckEmptyLine(new HeaderSegmentDriverLine(lines[i], i + 1, _val), _val);
                        else i--;
                        if (++i < lines.Length && !IsSectionHeader(lines[i]))
                            Lines[i] = CheckEmptyLine(new HeaderSegmentCoDriverLine(lines[i], i + 1, _val), _val);
                        else i--;
                        if (++i < lines.Length && !IsSectionHeader(lines[i]))
                            Lines[i] = CheckEmptyLine(new HeaderSegmentCMVLine(lines[i], i + 1, _val), _val);
                        else i--;
                        if (++i < lines.Length && !IsSectionHeader(lines[i]))
                            Lines[i] = CheckEmptyLine(new HeaderSegmentCarrierLine(lines[i], i + 1, _val), _val);
                        else i--;
                        if (++i < lines.Length && !IsSectionHeader(lines[i]))
                            Lines[i] = CheckEmptyLine(new HeaderSegmentShippingLine(lines[i], i + 1, _val), _val);
                        else i--;
                        if (++i < lines.Length && !IsSectionHeader(lines[i]))
                            Lines[i] = CheckEmptyLine(new HeaderSegmentLocationLine(lines[i], i + 1, _val), _val);
                        else i--;
                        if (++i < lines.Length && !IsSectionHeader(lines[i]))
                            Lines[i] = CheckEmptyLine(new HeaderSegmentELDInfoLine(lines[i], i + 1, _val), _val);
                        else i--;
                        break;
                    case SectionHeaderValues.UserList:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        // Takes every following line up to the next recognized header: blank ones
                        // become EmptyLine and the rest become this section's line class. The
                        // sections below follow the same pattern.
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new UserLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.CMVList:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new CMVLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.ELDEventList:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new ELDEventLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.ELDEventAnnotaionsAndComments:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new ELDEventAnnotationLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.DriversCertificationRecertificationActions:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new DriverCertificationLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.MalfunctionsAndDataDiagnosticEvents:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new MalfunctionDiagnosticLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.ELDLoginLogoutReport:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new ELDLoginLogoutLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.CMVEnginePowerUpShutDownActivity:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new EnginePowerUpShutDownLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.UnidentifiedDriverProfileRecords:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        while (i + 1 < lines.Length && CheckSectionHeader(lines[i + 1]) == SectionHeaderValues.None)
                        {
                            i++;
                            Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new UnidentifiedDriverProfileRecordLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    case SectionHeaderValues.EndOfFile:
                        Lines[i] = new SectionHeaderLine(lines[i], i + 1, _val);
                        // After the end-of-file header, blank lines are skipped, the next line
                        // becomes the FileChecksumLine, blank lines are skipped again, and the
                        // line after them is stored as EmptyLine. Example: header at index 20,
                        // blank at 21, checksum at 22 and the empty string left by a trailing CR
                        // at 23 give EmptyLine at 21, FileChecksumLine at 22 and EmptyLine at 23.
                        if (++i < lines.Length)
                        { 
                            i+=ConsumeEmptyLines(i,lines);
                        }
                        if (i < lines.Length)
                        {
                            Lines[i] = new FileChecksumLine(lines[i], i + 1, _val);
                        }
                        if (++i < lines.Length)
                        {
                            i += ConsumeEmptyLines(i, lines);
                        }
                        if (i < lines.Length)
                        {
                            Lines[i] = new EmptyLine(lines[i], i + 1, _val);
                        }
                        break;
                    default:
                        // Rows outside any section, such as those before the first header.
                        Lines[i] = !string.IsNullOrWhiteSpace(lines[i]) ? new UnknownLine(lines[i], i + 1, _val) : (FileLine)new EmptyLine(lines[i], i + 1, _val);
                        break;
                }
            
            }
            

            

        }
        
        

        public string Filename
        {
            get;
            set;
        }

        /// <summary>
        /// Raw text as given. ParseFile and the line break check in Validate both read it, so
        /// changing it after parsing leaves Lines out of step.
        /// </summary>
        public string Body
        {
            get;
            set;
        }

        /// <summary>
        /// Broken into lines
        /// </summary>
        public FileLine[] Lines
        {
            get;
            set;
        }


        public FileVersion Version
        {
            get;
            set;
        }


        /// <summary>
        /// Null until Validate or SetErrors runs; ToEROD and ToSavableEROD read it after ensuring
        /// validation.
        /// </summary>
        public IEnumerable<ValidationError> Errors
        {
            get;
            set;
        }


        /// <summary>
        /// Starts as NotValidated; ToEROD and ToSavableEROD use that value to decide whether to run
        /// Validate first.
        /// </summary>
        public ValidationStatus ValidationStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Expected values stored by the full Validate and compared with the ELD info header line
        /// unless SkipValidationFileMatch is set.
        /// </summary>
        public string ValidationOutputFileComment
        {
            get;
            set;
        }

        public string ValidationELDId
        {
            get;
            set;
        }

        public string ValidationELDRegistrationId
        {
            get;
            set;
        }

        public X509Certificate2 ValidationCertificate
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the whole file as text and tags it V1. Both repositories default to null, so
        /// parsing needs a validation repository passed in.
        /// </summary>
        public static File FromPath(string path, IValidationRepository val = null, IVendorRepository vendors = null)
        {
            return new File(System.IO.File.ReadAllText(path), Path.GetFileName(path), FileVersion.V1, val, vendors);
        }

        /// <summary>
        /// Minimal validate - only validates that the file signature is correct
        /// </summary>
        public void Validate()
        {
            // Passes empty expected values and no certificate and skips the vendor and
            // expected-value checks. Parsing, structure, checksum, per-line and cross-reference
            // checks still run.
            Validate("", "", "", null, ValidationOptions.SkipValidationFileMatch | ValidationOptions.SkipVendorValidation);
        }

        /// <summary>
        /// Full file validation
        /// </summary>
        /// <param name="outputFileComment"></param>
        /// <param name="eldId"></param>
        /// <param name="eldRegistrationId"></param>
        /// <param name="cert"></param>
        /// <param name="options"></param>
        public void Validate(string outputFileComment, string eldId, string eldRegistrationId, X509Certificate2 cert, ValidationOptions options)
        {
            // Stored before any check, so they are set on the file even when validation stops
            // early.
            ValidationOutputFileComment = outputFileComment;
            ValidationELDId = eldId;
            ValidationELDRegistrationId = eldRegistrationId;

            // Collects messages from every stage; SetErrors receives the whole list at the end.
            var preErrors = new System.Collections.Generic.List<ValidationError>();
            if (!options.HasFlag(ValidationOptions.SkipVendorValidation))
            {
                // Expired devices are always part of the lookup; the options can add test,
                // decertified and pending ones.
                ELDLookupOptions vendorOptions = ELDLookupOptions.IncludeExpired;

                if (options.HasFlag(ValidationOptions.TestVendorValidation))
                {
                    vendorOptions |= ELDLookupOptions.IncludeTest;
                }
                if (options.HasFlag(ValidationOptions.IncludeDecertifiedProviders))
                {
                    vendorOptions |= ELDLookupOptions.IncludeDecertified;
                }
                if (options.HasFlag(ValidationOptions.IncludePendingProviders))
                {
                    vendorOptions |= ELDLookupOptions.IncludePending;
                }

                // Each listed status adds one message carrying the registration id, ELD id,
                // comment, and the certificate thumbprint, serial number and issuer. Any other
                // status adds nothing. Whether a message is an Error or a lesser type comes from
                // the repository.
                switch (_vendors.IsCertificateValidForDevice(cert, eldRegistrationId, eldId, vendorOptions))
                {
                    case ELDStatus.Decertified:
                        preErrors.Add(_val.GetError(ErrorMessage.ELDRevoked, 0, 0, 0, new string[] { eldRegistrationId, eldId, outputFileComment, cert.Thumbprint, cert.SerialNumber, cert.Issuer }));
                        break;
                    case ELDStatus.Expired:
                        preErrors.Add(_val.GetError(ErrorMessage.CertificateExpired, 0, 0, 0, new string[] { eldRegistrationId, eldId, outputFileComment, cert.Thumbprint, cert.SerialNumber, cert.Issuer }));
                        break;
                    case ELDStatus.NoMatch:
                        preErrors.Add(_val.GetError(ErrorMessage.InvalidELD, 0, 0, 0, new string[] { eldRegistrationId, eldId, outputFileComment, cert.Thumbprint, cert.SerialNumber, cert.Issuer }));
                        break;
                    case ELDStatus.Test:
                        preErrors.Add(_val.GetError(ErrorMessage.TestELDInfo, 0, 0, 0, new string[] { eldRegistrationId, eldId, outputFileComment, cert.Thumbprint, cert.SerialNumber, cert.Issuer }));
                        break;
                    case ELDStatus.Pending:
                        preErrors.Add(_val.GetError(ErrorMessage.ELDPending, 0, 0, 0, new string[] { eldRegistrationId, eldId, outputFileComment, cert.Thumbprint, cert.SerialNumber, cert.Issuer }));
                        break;
                }
            }

            // Only Error-level messages stop validation here. Lines is set to an empty array so
            // later readers such as ToEROD and FileDataCheck see no lines.
            if (preErrors.Where(x => x.ErrorType == ValidationStatus.Error).Count() > 0)
            {
                Errors = preErrors;
                ValidationStatus = ValidationStatus.Error;
                Lines = new FileLine[] { };
                return;
            }

            // parse the file
            ParseFile();

            if (!options.HasFlag(ValidationOptions.SkipValidationFileMatch))
            {
                // Uses the first ELD info header line and exact, case-sensitive string equality.
                // Values 0, 1 and 3 mark the spans of the registration id, ELD id and comment, and
                // a line with fewer than four values is skipped.
                var hse = Lines.Where(x => x is HeaderSegmentELDInfoLine).Cast<HeaderSegmentELDInfoLine>().FirstOrDefault();
                if (hse != null && hse.Values.Length >= 4)
                {
                    if (hse.ELDRegistrationId != ValidationELDRegistrationId)
                    {
                        preErrors.Add(_val.GetError(ErrorMessage.ParamMismatch, hse.LineNumber, hse.ValueStartPosition(0), hse.ValueEndPosition(0), new string[] { "ELD Registration ID", ValidationELDRegistrationId, hse.ELDRegistrationId }));
                    }
                    if (hse.ELDVendorId != ValidationELDId)
                    {
                        preErrors.Add(_val.GetError(ErrorMessage.ParamMismatch, hse.LineNumber, hse.ValueStartPosition(1), hse.ValueEndPosition(1), new string[] { "ELD Identifier", ValidationELDId, hse.ELDVendorId }));
                    }
                    if (hse.OutputFileComment != ValidationOutputFileComment)
                    {
                        preErrors.Add(_val.GetError(ErrorMessage.ParamMismatch, hse.LineNumber, hse.ValueStartPosition(3), hse.ValueEndPosition(3), new string[] { "Output File Comment", ValidationOutputFileComment, hse.OutputFileComment }));
                    }
                }
            }

            // These three cases are checked in order and exclude each other: a blank body, a body
            // without line breaks (one line), then a file whose lines are all empty or unknown.
            // Only a file past all three gets the remaining checks.
            if (string.IsNullOrWhiteSpace(Body))
            {
                preErrors.Add(_val.GetError(ErrorMessage.EmptyFile));
            }
            else
                if (Lines.Length == 1)
            {
                preErrors.Add(_val.GetError(ErrorMessage.NoLines));
            }
            else
                    if (Lines.Where(x => !(x is EmptyLine || x is UnknownLine)).Count() == 0)
            {
                preErrors.Add(_val.GetError(ErrorMessage.NotAFile));
            }
            else
            {
                
                #region Section Not Present / Dupicate Section Errors

                // Walks every integer from ELDFileSectionHeader to EndOfFile. Each value with no
                // header line adds MissingSection with the lookup key and the same key without
                // trailing colons and spaces.
                for (var i = (int)SectionHeaderValues.ELDFileSectionHeader; i <= (int)SectionHeaderValues.EndOfFile; i++)
                {
                    if (Lines.Where(x => x is SectionHeaderLine && (int)(x as SectionHeaderLine).Section == i).Count() == 0)
                    {
                        preErrors.Add(_val.GetError(ErrorMessage.MissingSection, 0, 0, 0,
                            _val.GetGenericLookupValues(Lookups.LookupSet.SectionHeader).Where(x => Convert.ToInt32(x.Description) == i).Select(x => x.Key).FirstOrDefault(),
                            _val.GetGenericLookupValues(Lookups.LookupSet.SectionHeader).Where(x => Convert.ToInt32(x.Description) == i).Select(x => x.Key).FirstOrDefault().TrimEnd(':',' ')
                            ));
                    }
                }
                // A section whose header appears two or more times adds one DuplicateSection
                // message, not one per copy.
                for (var i = (int)SectionHeaderValues.ELDFileSectionHeader; i <= (int)SectionHeaderValues.EndOfFile; i++)
                {
                    if (Lines.Where(x => x is SectionHeaderLine && (int)(x as SectionHeaderLine).Section == i).Count() > 1)
                    {
                        preErrors.Add(_val.GetError(ErrorMessage.DuplicateSection, 0, 0, 0
                            , _val.GetGenericLookupValues(Lookups.LookupSet.SectionHeader)
                            .Where(x => Convert.ToInt32(x.Description) == i)
                            .Select(x => x.Key)
                            .FirstOrDefault()
                        ));
                    }
                }

                #endregion

                // validate that the file checksum / signature is valid before validating all of the lines of the file
                if (!preErrors.Any(x => x.ErrorType == ValidationStatus.Error))
                {

                    // check the file data check value for validity
                    if (!IsFileDataCheckValueValid())
                    {

                        // recalculate the file data check value...
                        var dc = Lines.Select(x => x.CalculateLineDataCheckValue()).Sum();
                        // The intermediate values are recomputed only to pass them into the
                        // message. They are the sum of every line's check value, that sum narrowed
                        // to ushort, the result of Helper.RotateBytesLeft by 3, and that result
                        // XORed with the file constant.
                        var fileChecksumValue = (ushort)dc;
                        var rotatedBytes = Helper.RotateBytesLeft(fileChecksumValue, 3);
                        var xorValue = (ushort)(rotatedBytes ^ FILE_DATA_CHECK_XOR_VALUE);

                        // The message also shows the stored check text and the recomputed one,
                        // spanning the checksum line from column 1 to its end. Without a checksum
                        // line, the line number and length fall back to 0.
                        var actualFileChecksum = FileDataCheck;
                        var recalcedFileChecksum = CalculateFileDataCheck();

                        preErrors.Add(_val.GetError(ErrorMessage.FileDataCheck,
                            Lines.Where(x => x is FileChecksumLine).Select(x => x.LineNumber).FirstOrDefault(),
                            1,
                            Lines.Where(x => x is FileChecksumLine).Select(x => x.Text.Length).FirstOrDefault(),
                            actualFileChecksum,
                            recalcedFileChecksum,
                            dc, fileChecksumValue, rotatedBytes, xorValue
                        ));
                    }


                    // Per-line validation runs only while no Error-level message exists, so a file
                    // with a structural error gets no line-level messages.
                    preErrors.AddRange(Lines.Select(x => x.Validate()).SelectMany(x => x));
                }

                // Each header line type, the checksum line and an empty line must appear at least
                // once. These checks run whatever the earlier results were.
                if (Lines.Where(x => x is HeaderSegmentCarrierLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0, "ELD File Header" , _val.GetLineDefinition(LineType.HeaderSegmentCarrierLine).Description) );

                if (Lines.Where(x => x is HeaderSegmentCMVLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0, "ELD File Header", _val.GetLineDefinition(LineType.HeaderSegmentCMVLine).Description) );

                if (Lines.Where(x => x is HeaderSegmentCoDriverLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0, "ELD File Header", _val.GetLineDefinition(LineType.HeaderSegmentCoDriverLine).Description) );

                if (Lines.Where(x => x is HeaderSegmentDriverLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0, "ELD File Header", _val.GetLineDefinition(LineType.HeaderSegmentDriverLine).Description) );

                if (Lines.Where(x => x is HeaderSegmentELDInfoLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0, "ELD File Header", _val.GetLineDefinition(LineType.HeaderSegmentELDInfoLine).Description) );

                if (Lines.Where(x => x is HeaderSegmentLocationLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0, "ELD File Header", _val.GetLineDefinition(LineType.HeaderSegmentLocationLine).Description) );

                if (Lines.Where(x => x is HeaderSegmentShippingLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0, "ELD File Header", _val.GetLineDefinition(LineType.HeaderSegmentShippingLine).Description) );

                if (Lines.Where(x => x is FileChecksumLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0,"End of File", _val.GetLineDefinition(LineType.FileChecksumLine).Description) );

                // Passes if any EmptyLine exists, including the last line after the checksum.
                if (Lines.Where(x => x is EmptyLine).Count() == 0) preErrors.Add(_val.GetError(ErrorMessage.MissingLine, 0,0,0, "End of File", _val.GetLineDefinition(LineType.EmptyLine).Description) );

                // Detected again from the raw Body, so a file split on "\r\n" reports that break
                // here even though parsing accepted it.
                var lineBreakType = FindDelimInUse(Body);

                // Only a plain CR counts as a valid line break. Other breaks are shown in the
                // message as the escaped text "&lt;CR&gt;" or "&lt;LF&gt;".
                if (!string.IsNullOrEmpty(lineBreakType) && lineBreakType != "\r")
                { // specs say CR only...
                    preErrors.Add(_val.GetError(ErrorMessage.InvalidLineDelimeter, 0, 0, 0,lineBreakType.Replace("\r", "&lt;CR&gt;").Replace("\n", "&lt;LF&gt;")));
                }

                // check for unexpected empty lines
                preErrors.AddRange(Lines.Where(x => x is EmptyLine && x.LineNumber != Lines.Length).Select(x => _val.GetError(ErrorMessage.UnexpectedEmptyLine, x.LineNumber, 1, x.Text.Length)));

                preErrors.AddRange(Lines.Where(x => x is UnknownLine).Select(x => _val.GetError(ErrorMessage.UnexpectedLine, x.LineNumber, 1, x.Text.Length)));

                if (Lines.Where(x => !(x is SectionHeaderLine) && !(x is UnknownLine) && !(x is EmptyLine)).SelectMany(x => x.UnTrimmedValues).Where(v => v.StartsWith("\"") && v.EndsWith("\"")).Count()
                    >= (Lines.Where(x => !(x is SectionHeaderLine) && !(x is UnknownLine) && !(x is EmptyLine)).Select(x => x.UnTrimmedValues.Length).Sum() / 4) // report once for the whole file when at least 25% of the values are wrapped in quotes
                    ) preErrors.Add(_val.GetError(ErrorMessage.WrappedInQuotes, 1, 1, 1));
                else
                    preErrors.AddRange(Lines.Where(x => x.UnTrimmedValues.Select(v => v.Trim()).Where(v => v.StartsWith("\"") && v.EndsWith("\"")).Count() == x.UnTrimmedValues.Count())
                        .Select(x => _val.GetError(ErrorMessage.WrappedInQuotes, x.LineNumber, 1, x.Text.Length)));

                // Cross-reference checks run only when no message of any type exists yet. Event,
                // certification, malfunction and unidentified-driver lines must name a CMV order
                // number found on a CMV list line, and event lines a user order number found on a
                // user line. The number passed to ValueStartPosition is that field's value index.
                if (preErrors.Count() == 0)
                {
                    // A deferred query, so each Contains call below enumerates Lines again.
                    var cmvOrderNumbers = Lines.Where(x => x is CMVLine).Select(x => ((CMVLine)x).OrderNumber);
                    preErrors.AddRange(Lines.Where(x => x is ELDEventLine).Select(x => (ELDEventLine)x).Where(x => !cmvOrderNumbers.Contains(x.CMVOrderNumber)).Select(x => _val.GetError(ErrorMessage.MissingCMV, x.LineNumber, x.ValueStartPosition(12), x.ValueEndPosition(12), null, null, x.CMVOrderNumber)));
                    preErrors.AddRange(Lines.Where(x => x is DriverCertificationLine).Select(x => (DriverCertificationLine)x).Where(x => !cmvOrderNumbers.Contains(x.CMVOrderNumber)).Select(x => _val.GetError(ErrorMessage.MissingCMV, x.LineNumber, x.ValueStartPosition(5), x.ValueEndPosition(5), null, null, x.CMVOrderNumber)));
                    preErrors.AddRange(Lines.Where(x => x is MalfunctionDiagnosticLine).Select(x => (MalfunctionDiagnosticLine)x).Where(x => !cmvOrderNumbers.Contains(x.CMVOrderNumber)).Select(x => _val.GetError(ErrorMessage.MissingCMV, x.LineNumber, x.ValueStartPosition(7), x.ValueEndPosition(7), null, null, x.CMVOrderNumber)));
                    preErrors.AddRange(Lines.Where(x => x is UnidentifiedDriverProfileRecordLine).Select(x => (UnidentifiedDriverProfileRecordLine)x).Where(x => !cmvOrderNumbers.Contains(x.CMVOrderNumber)).Select(x => _val.GetError(ErrorMessage.MissingCMV, x.LineNumber, x.ValueStartPosition(12), x.ValueEndPosition(12), null, null, x.CMVOrderNumber)));

                    var userOrderNumbers = Lines.Where(x => x is UserLine).Select(x => ((UserLine)x).OrderNumber);
                    preErrors.AddRange(Lines.Where(x => x is ELDEventLine).Select(x => (ELDEventLine)x).Where(x => !userOrderNumbers.Contains(x.UserOrderNumber)).Select(x => _val.GetError(ErrorMessage.MissingUser, x.LineNumber, x.ValueStartPosition(13), x.ValueEndPosition(13), null, null, x.UserOrderNumber)));

                }
            }
            // Reached by every path past the early return, so ValidationStatus reflects the final
            // list.
            SetErrors(preErrors);

        }

        /// <summary>
        /// Stores the list and takes the status from the most severe type present: Error over
        /// Warning over Information. An empty list, or one holding only other types, gives Valid.
        /// </summary>
        public void SetErrors(IEnumerable<ValidationError> errors)
        {
            Errors = errors;

            if (errors.Where(x => x.ErrorType == ValidationStatus.Error).Count() > 0)
            {
                ValidationStatus = ValidationStatus.Error;
            }
            else
                if (errors.Where(x => x.ErrorType == ValidationStatus.Warning).Count() > 0)
            {
                ValidationStatus = ValidationStatus.Warning;
            }
            else
                    if (errors.Where(x => x.ErrorType == ValidationStatus.Information).Count() > 0)
            {
                ValidationStatus = ValidationStatus.Information;
            }
            else
            {
                ValidationStatus = ValidationStatus.Valid;
            }



        }

        /// <summary>
        /// Compares the stored checksum line text with the recomputed hex string using exact,
        /// case-sensitive equality.
        /// </summary>
        public bool IsFileDataCheckValueValid()
        {
            return FileDataCheck == CalculateFileDataCheck();
        }

        /// <summary>
        /// Reads the File Line Data Check string of the file
        /// </summary>
        /// <returns></returns>
        public string FileDataCheck
        {
            get
            {
                // SingleOrDefault throws if parsing produced more than one checksum line. Lines
                // must already be set by ParseFile or Validate.
                var result = Lines.Where(x => x is FileChecksumLine).SingleOrDefault();
                if (result == null) return "";
                return result.Text;
            }
        }

        /// <summary>
        /// Calculates the Data Check string of the file by calculating each checksum of each line in the file
        /// </summary>
        /// <returns></returns>
        public string CalculateFileDataCheck()
        {
            // Every entry in Lines contributes through its own CalculateLineDataCheckValue,
            // headers and empty lines included. The total is narrowed to ushort, passed through
            // Helper.RotateBytesLeft by 3, XORed with the file constant and formatted by
            // Helper.ToHex.
            var dc = Lines.Select(x => x.CalculateLineDataCheckValue()).Sum();
            var fileChecksumValue = (ushort)dc;
            fileChecksumValue = Helper.RotateBytesLeft(fileChecksumValue, 3);
            fileChecksumValue ^= FILE_DATA_CHECK_XOR_VALUE;

            return Helper.ToHex(fileChecksumValue);
        }

        /// <summary>
        /// Same as ToEROD with an id, but without one.
        /// </summary>
        public EROD ToEROD()
        {
            return ToEROD(null);
        }

        public EROD ToEROD(Guid? id)
        {
            // Runs only the reduced Validate, so the certificate and expected-value checks apply
            // only if the caller validated earlier.
            if (ValidationStatus == ValidationStatus.NotValidated)
            {
                Validate();
            }

            var errorLines = Errors.Where(x => x.ErrorType == ValidationStatus.Error).Select(x => x.Line).Distinct();
            
            // the header segments that have no structure errors
            var carrierHeaderSegment = Lines.Where(x => x is HeaderSegmentCarrierLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentCarrierLine>().FirstOrDefault();
            // Each header field comes from the first line of its type that has no Error and
            // reports IsValidated. When none qualifies, fields fall back to zero, an empty string
            // or a new default object.
            var cmvHeaderSegment = Lines.Where(x => x is HeaderSegmentCMVLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentCMVLine>().FirstOrDefault();
            var coDriverHeaderSegment = Lines.Where(x => x is HeaderSegmentCoDriverLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentCoDriverLine>().FirstOrDefault();
            var driverHeaderSegment = Lines.Where(x => x is HeaderSegmentDriverLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentDriverLine>().FirstOrDefault();
            var eldInfoHeaderSegment = Lines.Where(x => x is HeaderSegmentELDInfoLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentELDInfoLine>().FirstOrDefault();
            var locationHeaderSegment = Lines.Where(x => x is HeaderSegmentLocationLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentLocationLine>().FirstOrDefault();
            var shippingHeaderSegment = Lines.Where(x => x is HeaderSegmentShippingLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentShippingLine>().FirstOrDefault();

            // CurrentDateTime needs both the location line, for the date and time, and the carrier
            // line, for the UTC offset. If either is missing, it is the default DateTimeOffset.
            var erod = new EROD()
            {
                OutputFile = this,
                Id = id,
                DOTNumber = carrierHeaderSegment?.DOTNumber ?? 0,
                CarrierName = carrierHeaderSegment != null ? carrierHeaderSegment.CarrierName : "",
                MultidayBasis = carrierHeaderSegment?.MultidayBasisUsed ?? 0,
                DayStartTime = carrierHeaderSegment?.Hour24PeriodStartTime.TimeOfDay ?? new TimeSpan(),
                UTCOffset = carrierHeaderSegment?.UTCOffset ?? new TimeSpan(),
                ShippingDocumentNumber = shippingHeaderSegment != null ? shippingHeaderSegment.ShippingDocumentNumber : "",
                ExemptDriverConfiguration = shippingHeaderSegment != null ? shippingHeaderSegment.ExemptDriverConfiguration : new GenericLookupValue(),
                CurrentDateTime = (locationHeaderSegment == null || carrierHeaderSegment == null) ? new DateTimeOffset() : new DateTimeOffset(locationHeaderSegment.CurrentDateTime, carrierHeaderSegment.UTCOffset),
                CurrentLocation = locationHeaderSegment != null ? locationHeaderSegment.GetLocation() : new Location(),
                CurrentTotalVehicleMiles = locationHeaderSegment != null ? locationHeaderSegment.CurrentTotalVehicleMiles : 0,
                CurrentTotalEngineHours = locationHeaderSegment != null ? locationHeaderSegment.CurrentTotalEngineHours : 0d,
                ELDRegistrationId = eldInfoHeaderSegment != null ? eldInfoHeaderSegment.ELDRegistrationId : "",
                ELDVendorId = eldInfoHeaderSegment != null ? eldInfoHeaderSegment.ELDVendorId : "",
                ELDAuthenticationValue = eldInfoHeaderSegment != null ? eldInfoHeaderSegment.ELDAuthenticationValue : "",
                OutputFileComment = eldInfoHeaderSegment != null ? eldInfoHeaderSegment.OutputFileComment : "",
                TrailerNumbers = cmvHeaderSegment != null ? cmvHeaderSegment.TrailerNumbers : new string[] { },
                Driver = driverHeaderSegment != null ? driverHeaderSegment.ToDriver() : new Driver() { LicenseState = new State() },
                CoDriver = coDriverHeaderSegment != null ? coDriverHeaderSegment.ToDriver() : new Driver(),
                CMV = cmvHeaderSegment != null ? cmvHeaderSegment.ToCMV() : new CMV() { VIN = new VIN() },
                ValidationStatus = this.ValidationStatus,
            };

            // Lists are built only when the status is not Error. A file with errors keeps its
            // header values but gets empty lists and every message.
            if (erod.ValidationStatus != ValidationStatus.Error)
            {

                // update the file messages to include only file validation messages
                erod.FileValidationMessages = Errors.Where(x =>
                    Lines.Where(l => !(l is IEventLine) && !(l is CMVLine) && !(l is UserLine)).Select(l => l.LineNumber).Contains(x.Line)
                ).ToList();

                var annotations = Lines.Where(x => x is ELDEventAnnotationLine).Cast<ELDEventAnnotationLine>();

                // CMVList and UserList must be set before EventList, because ToEvent is given
                // erod.CMVList and erod.UserList.
                erod.CMVList = Lines.Where(x => x is CMVLine).Cast<CMVLine>().Select(x => x.ToCMV(Errors)).OrderBy(x => x.OrderNumber).ToList();
                erod.UserList = Lines.Where(x => x is UserLine).Cast<UserLine>().Select(x => x.ToUser(Errors)).OrderBy(x => x.OrderNumber).ToList();
                // Every IEventLine type is converted with the header UTC offset and sorted by
                // DateTime.
                erod.EventList = Lines.Where(x => x is IEventLine).Cast<IEventLine>().Select(x => x.ToEvent(erod.UTCOffset, erod.CMVList, erod.UserList, annotations, Errors)).OrderBy(x => x.DateTime).ToList();
               
                // With no events, the period is a one-second span starting at CurrentDateTime.
                erod.PeriodStartDateTime = erod.EventList.Count() != 0 ? erod.EventList.Min(x => x.DateTime) : erod.CurrentDateTime;
                erod.PeriodEndDateTime = erod.EventList.Count() != 0 ? erod.EventList.Max(x => x.DateTime) : erod.CurrentDateTime.AddSeconds(1.0);

                

                // Engine power events that have a CMV take the CMV object from a duty status,
                // record-of-duty or intermediate event whose VIN and PowerUnitNumber compare
                // equal. Codes 1 and 2 use the earliest such event at or after their time; other
                // codes use the latest at or before it. If none matches, the event keeps its CMV.
                // Assigning ev.CMV does not change EventList, so the enumeration stays valid.
                foreach(var ev in erod.EventList.Where(x=>x.EventType == EventType.EnginePower && x.CMV != null)) {

                    if (ev.Code.Key == "1" || ev.Code.Key == "2") {
                        var cmv = erod.EventList.Where(x => x.DateTime >= ev.DateTime && (x.EventType == EventType.DutyStatusChange || x.EventType == EventType.EventEffectingRecordOfDutyStatus || x.EventType == EventType.IntermediateLog) && x.CMV != null &&  x.CMV.VIN == ev.CMV.VIN && x.CMV.PowerUnitNumber == ev.CMV.PowerUnitNumber).OrderBy(x => x.DateTime).Select(x => x.CMV).FirstOrDefault();
                        if (cmv != null) {
                            ev.CMV = cmv;
                        }
                    }
                    else {

                        var cmv = erod.EventList.Where(x => x.DateTime <= ev.DateTime && (x.EventType == EventType.DutyStatusChange || x.EventType == EventType.EventEffectingRecordOfDutyStatus || x.EventType == EventType.IntermediateLog) && x.CMV != null && x.CMV.VIN == ev.CMV.VIN && x.CMV.PowerUnitNumber == ev.CMV.PowerUnitNumber).OrderByDescending(x => x.DateTime).Select(x => x.CMV).FirstOrDefault();
                        if (cmv != null) {
                            ev.CMV = cmv;
                        }
                    }
                    

                }


            }
            else {
                erod.EventList = new List<Event>();
                erod.UserList = new List<User>();
                erod.CMVList = new List<CMV>();
                // Every message is returned as a file message, since no event, CMV or user entries
                // exist to carry them.
                erod.FileValidationMessages = Errors.ToList();
            }

            return erod;
        }

        /// <summary>
        /// Allows saving of the EROD document regardless of errors - returns all file errors for saving, but no events,cmv lines, etc
        /// </summary>
        /// <returns></returns>
        public EROD ToSavableEROD()
        {
            if (ValidationStatus == ValidationStatus.NotValidated)
            {
                Validate();
            }

            // Uses the same header extraction as ToEROD. Unlike it, this sets no id or
            // ValidationStatus and always leaves the lists empty, whatever the status.
            var errorLines = Errors.Where(x => x.ErrorType == ValidationStatus.Error).Select(x => x.Line).Distinct();

            // the header segments that have no structure errors
            var carrierHeaderSegment = Lines.Where(x => x is HeaderSegmentCarrierLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentCarrierLine>().FirstOrDefault();
            var cmvHeaderSegment = Lines.Where(x => x is HeaderSegmentCMVLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentCMVLine>().FirstOrDefault();
            var coDriverHeaderSegment = Lines.Where(x => x is HeaderSegmentCoDriverLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentCoDriverLine>().FirstOrDefault();
            var driverHeaderSegment = Lines.Where(x => x is HeaderSegmentDriverLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentDriverLine>().FirstOrDefault();
            var eldInfoHeaderSegment = Lines.Where(x => x is HeaderSegmentELDInfoLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentELDInfoLine>().FirstOrDefault();
            var locationHeaderSegment = Lines.Where(x => x is HeaderSegmentLocationLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentLocationLine>().FirstOrDefault();
            var shippingHeaderSegment = Lines.Where(x => x is HeaderSegmentShippingLine && !errorLines.Contains(x.LineNumber) && x.IsValidated).Cast<HeaderSegmentShippingLine>().FirstOrDefault();

            var erod = new EROD()
            {
                OutputFile = this,
                DOTNumber = carrierHeaderSegment?.DOTNumber ?? 0,
                CarrierName = carrierHeaderSegment != null ? carrierHeaderSegment.CarrierName : "",
                MultidayBasis = carrierHeaderSegment?.MultidayBasisUsed ?? 0,
                DayStartTime = carrierHeaderSegment?.Hour24PeriodStartTime.TimeOfDay ?? new TimeSpan(),
                UTCOffset = carrierHeaderSegment?.UTCOffset ?? new TimeSpan(),
                ShippingDocumentNumber = shippingHeaderSegment != null ? shippingHeaderSegment.ShippingDocumentNumber : "",
                ExemptDriverConfiguration = shippingHeaderSegment != null ? shippingHeaderSegment.ExemptDriverConfiguration : new GenericLookupValue(),
                CurrentDateTime = (locationHeaderSegment == null || carrierHeaderSegment == null) ? new DateTimeOffset() : new DateTimeOffset(locationHeaderSegment.CurrentDateTime, carrierHeaderSegment.UTCOffset),
                CurrentLocation = locationHeaderSegment != null ? locationHeaderSegment.GetLocation() : new Location(),
                CurrentTotalVehicleMiles = locationHeaderSegment != null ? locationHeaderSegment.CurrentTotalVehicleMiles : 0,
                CurrentTotalEngineHours = locationHeaderSegment != null ? locationHeaderSegment.CurrentTotalEngineHours : 0d,
                ELDRegistrationId = eldInfoHeaderSegment != null ? eldInfoHeaderSegment.ELDRegistrationId : "",
                ELDVendorId = eldInfoHeaderSegment != null ? eldInfoHeaderSegment.ELDVendorId : "",
                ELDAuthenticationValue = eldInfoHeaderSegment != null ? eldInfoHeaderSegment.ELDAuthenticationValue : "",
                OutputFileComment = eldInfoHeaderSegment != null ? eldInfoHeaderSegment.OutputFileComment : "",
                TrailerNumbers = cmvHeaderSegment != null ? cmvHeaderSegment.TrailerNumbers : new string[] { },
                Driver = driverHeaderSegment != null ? driverHeaderSegment.ToDriver() : new Driver() { LicenseState = new State() },
                CoDriver = coDriverHeaderSegment != null ? coDriverHeaderSegment.ToDriver() : new Driver(),
                CMV = cmvHeaderSegment != null ? cmvHeaderSegment.ToCMV() : new CMV() { VIN = new VIN() },
            };

            erod.EventList = new List<Event>();
            erod.UserList = new List<User>();
            erod.CMVList = new List<CMV>();
            erod.FileValidationMessages = Errors.ToList();


            return erod;
        }


        /// <summary>
        /// Rewrites a body so that each line check value and the file check value match the
        /// content. The body is split the same way ParseFile splits it. Every line except the last
        /// two, which are taken as the old checksum line and the trailing empty line, is kept with
        /// a recomputed check. A new checksum line and an empty string are then appended, so the
        /// CR-joined result ends in a single CR.
        /// </summary>
        public static string FixELDOutputFile(string body)
        {
            var delimInUse = FindDelimInUse(body); // \r\r\n is normal if the file was edited in Notepad, or saved as \r with version control capabilities (TortoiseSVN, etc).

            var lines = string.IsNullOrEmpty(delimInUse) ? body.Split('\r') : body.Replace(delimInUse, "\r").Split('\r');
            var outputLines = new List<string>();
            var checksums = new List<int>();
            // With fewer than two lines nothing is taken, and the output holds only the check
            // value computed from a sum of 0.
            foreach (var line in lines.Take(lines.Length - 2))
            {

                // Lines without a comma, such as blank ones, are copied unchanged and add nothing
                // to the file total.
                if (line.Contains(","))
                {
                    // Trailing commas are removed and the last two characters, taken as the old
                    // check value, are cut off. Example: "A,B,1F,," gives "A,B,", and the output
                    // is "A,B," plus the new hex plus ",,".
                    var stringToCheck = line.TrimEnd(',').Substring(0, line.TrimEnd(',').Length - 2);
                    // The check byte is the low byte of Helper.ToChecksumValue for the text before
                    // the check value, passed through Helper.RotateLeft by 3 and XORed with the
                    // line constant. Each byte is also kept for the file total.
                    var lineValue = Helper.ToChecksumValue(stringToCheck);
                    var checkSumByte = (byte)lineValue;
                    var leftShiftValue = Helper.RotateLeft(checkSumByte, 3);
                    var checkByte = (byte)(leftShiftValue ^ LINE_DATA_CHECK_XOR_VALUE);
                    checksums.Add(checkByte);
                    // Only the old check value is replaced. Trailing commas are kept after it,
                    // even though they were excluded from the checksum text.
                    outputLines.Add(stringToCheck + Helper.ToHex(checkByte) + line.Substring(stringToCheck.Length + 2));
                }
                else
                {
                    outputLines.Add(line);
                }
            }
            // Sums the new check bytes as an int. The ushort cast keeps the low 16 bits, so 70000
            // becomes 4464, before the same rotate and XOR that CalculateFileDataCheck applies.
            var dc = checksums.Sum();
            var fileChecksumValue = (ushort)dc;

            var rotatedBytes = Helper.RotateBytesLeft(fileChecksumValue, 3);
            var xorValue = (ushort)(rotatedBytes ^ FILE_DATA_CHECK_XOR_VALUE);
            outputLines.Add(Helper.ToHex(xorValue));
            outputLines.Add("");
            return string.Join("\r", outputLines);
        }



    }
}
