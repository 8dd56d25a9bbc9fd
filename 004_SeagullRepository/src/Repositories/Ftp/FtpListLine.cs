/*
 * Parses one line of an FTP LIST reply into typed fields. The Unix pattern is tried first and the
 * Microsoft pattern second. A line matching neither is marked Unknown and keeps its defaults.
 * Name, Timestamp and Length are filled the same way for both styles from the shared group names.
 * Ftp_FileInfo and Ftp_FolderInfo wrap an instance and read its properties.
 */
using System;
using System.Text.RegularExpressions;

namespace Seagull.Repository.Repositories.Ftp
{
    /// <summary>
    /// One line of an FTP LIST answer, in Unix style ("-rw-r--r-- 1 owner group 12 Dec 11 01:40 name") or
    /// Microsoft style ("12-11-26  01:40AM  &lt;DIR&gt;  name").
    /// </summary>
    internal class FtpListLine
    {
        /// <summary>
        /// Example: "-rw-r--r-- 1 owner group 12 Dec 11 01:40 name" gives type "-", permission
        /// "rw-r--r--", filecode "1", size "12", timestamp "Dec 11 01:40" and name "name". The name
        /// group takes the rest of the line, spaces included.
        /// </summary>
        private static readonly Regex UnixLine = new Regex(
            @"^(?<type>[\-dlbcps])(?<permission>\S{9})\s+(?<filecode>\d+)\s+(?<owner>\S+)\s+(?<group>\S+)\s+(?<size>\d+)\s+(?<timestamp>\w{3}\s+\d{1,2}\s+(\d{1,2}:\d{1,2}|\d{4}))\s(?<name>.+)$",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Example: "12-11-26  01:40AM  &lt;DIR&gt;  name" gives the dir group and no size group. A
        /// file line has digits where &lt;DIR&gt; stands, and these fill the size group instead.
        /// </summary>
        private static readonly Regex MicrosoftLine = new Regex(
            @"^(?<timestamp>\d{1,2}-\d{1,2}-\d{2,4}\s+\d{1,2}:\d{2}\s*([AaPp][Mm])?)\s+((?<dir><DIR>)|(?<size>\d+))\s+(?<name>.+)$",
            RegexOptions.CultureInvariant);

        public FtpListLine(string line)
        {
            // A null line is matched as the empty string, which neither pattern accepts, so it
            // ends as Unknown.
            Match match = UnixLine.Match(line ?? string.Empty);
            if (match.Success)
            {
                Style = Style.Unix;
                IsDirectory = match.Groups["type"].Value == "d";
                IsLink = match.Groups["type"].Value == "l";
                Permissions = match.Groups["permission"].Value;
                FileCode = match.Groups["filecode"].Value;
                Owner = match.Groups["owner"].Value;
                Group = match.Groups["group"].Value;
            }
            else if ((match = MicrosoftLine.Match(line ?? string.Empty)).Success)
            {
                Style = Style.Micorsoft;
                IsDirectory = match.Groups["dir"].Success;
                // Microsoft lines carry no permissions, file code, owner or group, so these become
                // empty strings rather than null.
                Permissions = FileCode = Owner = Group = string.Empty;
            }
            else
            {
                Style = Style.Unknown;
                // Returning here leaves Name and Timestamp null, Length 0 and IsDirectory and
                // IsLink false. As a result, IsDotEntry is false.
                return;
            }
            Name = match.Groups["name"].Value;
            // Runs of whitespace collapse to one space, so "Dec  1 2020" becomes "Dec 1 2020"
            // before it is parsed as a date.
            Timestamp = Regex.Replace(match.Groups["timestamp"].Value, @"\s+", " ");
            long size;
            // A <DIR> line has no size group, so the parse of "" fails and Length is 0. Digits too
            // large for a long also give 0.
            Length = long.TryParse(match.Groups["size"].Value, out size) ? size : 0;
        }

        public Style Style { get; private set; }
        public bool IsDirectory { get; private set; }
        public bool IsLink { get; private set; }
        public string Permissions { get; private set; }
        public string FileCode { get; private set; }
        public string Owner { get; private set; }
        public string Group { get; private set; }
        public string Name { get; private set; }
        public string Timestamp { get; private set; }
        public long Length { get; private set; }

        /// <summary>True for the entries "." and "..".</summary>
        public bool IsDotEntry
        {
            get { return Name == "." || Name == ".."; }
        }
    }
}
