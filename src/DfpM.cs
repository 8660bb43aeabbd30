/*
 * Models an aerial shot as an ImageRecord that holds one ImageFile per camera image, and compares
 * both types field by field. ImageRecordHelper narrows record lists in two ways: by frame numbers
 * parsed from range text through ExtractRange, or by image type. The type filter builds new
 * records, copying shot data through CopyRecordPropertiesWithoutImageFiles and attaching only the
 * matching files. IBuilder declares the operations that scan images into ShotImagery or
 * ImageRecord collections, assign them to named collections and create models from them.
 */
using Microsoft.UltraCam.Core.Managed;
using Microsoft.UltraCam.DevCore.Managed;
using Microsoft.UltraCam.DragonFly.Managed.AbsLibWrp;
using Microsoft.UltraCam.DragonFly.Managed.DfModel;
using Microsoft.UltraCam.Vision;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.UltraCam.Dfp.Managed
{
    using Microsoft.UltraCam.Aerial.Managed;

    // an image file within an image record
    public class ImageFile : IEquatable<object>
    {
        public ImageFile()
        {
            CameraType = CameraType.Unknown;
            Type = InfoImageType.Undefined;
            // Starts as a new Pose3D because Equals reads Eccentricity.Position and
            // Eccentricity.Orientation on both objects without checking for null.
            Eccentricity = new Pose3D();
        }

        /// <summary>
        /// C# picks this overload only when the argument's static type is ImageFile; a call through
        /// object uses the inherited Equals(object). It returns at the first field that differs and
        /// checks the strings with ordinal string.Equals, so two unset (null) paths count as equal.
        /// </summary>
        public bool Equals(ImageFile file)
        {
            if (file == null)
            {
                return false;
            }

            if (!this.CameraType.Equals(file.CameraType)) return false;
            if (!string.Equals(this.CameraSerialId, file.CameraSerialId)) return false;
            // double.Equals is exact, with no tolerance: 120.0 and 120.0000001 differ, while NaN
            // equals NaN.
            if (!this.PrincipalDistanceMm.Equals(file.PrincipalDistanceMm)) return false;
            if (!this.PrincipalPointXmm.Equals(file.PrincipalPointXmm)) return false;
            if (!this.PrincipalPointYmm.Equals(file.PrincipalPointYmm)) return false;
            if (!this.SensorPixelSizeMicron.Equals(file.SensorPixelSizeMicron)) return false;
            if (!this.BitDepth.Equals(file.BitDepth)) return false;
            if (!this.ImageWidthPixels.Equals(file.ImageWidthPixels)) return false;
            if (!this.ImageHeightPixels.Equals(file.ImageHeightPixels)) return false;
            if (!string.Equals(this.DfiUnc, file.DfiUnc)) return false;
            if (!string.Equals(this.DfcUnc, file.DfcUnc)) return false;
            if (!this.Type.Equals(file.Type)) return false;
            if (!this.Eccentricity.Position.Coordinates.Equals(file.Eccentricity.Position.Coordinates)) return false;
            if (!this.Eccentricity.Orientation.Angles.Equals(file.Eccentricity.Orientation.Angles)) return false;

            return true;
        }

        //---------------------------------------------------------------------------------------

        public CameraType CameraType { get; set; }
        public string CameraSerialId { get; set; }
        public double PrincipalDistanceMm { get; set; }
        public double PrincipalPointXmm { get; set; }
        public double PrincipalPointYmm { get; set; }
        public double SensorPixelSizeMicron { get; set; }
        public byte BitDepth { get; set; }
        public uint ImageWidthPixels { get; set; }
        public uint ImageHeightPixels { get; set; }
        public string DfiUnc { get; set; }
        public string DfcUnc { get; set; }
        public InfoImageType Type { get; set; }
        public Pose3D Eccentricity { get; set; }
    }

    //=======================================================================================

    // an image record (single shot)
    public class ImageRecord : IEquatable<object>
    {
        public ImageRecord()
        {
            Guid = Guid.Empty;
            RecordGuid = Guid.Empty;
            // Same reason as for the file's Eccentricity: Equals dereferences Pose on both
            // records.
            Pose = new Pose3D();
        }

        /// <summary>
        /// Compares the shot fields, then the image files pairwise in order. The same files in a
        /// different order make two records unequal.
        /// </summary>
        public bool Equals(ImageRecord rec)
        {
            if (rec == null)
            {
                return false;
            }

            if (!FrameNumber.Equals(rec.FrameNumber)) return false;
            if (!Guid.Equals(rec.Guid)) return false;
            if (!RecordGuid.Equals(rec.RecordGuid)) return false;
            if (!string.Equals(EpsgProjectedCoordSystemKey, rec.EpsgProjectedCoordSystemKey)) return false;
            if (!Pose.Position.Coordinates.Equals(rec.Pose.Position.Coordinates)) return false;
            if (!Pose.Orientation.Angles.Equals(rec.Pose.Orientation.Angles)) return false;
            if (!TrackOverGround.Equals(rec.TrackOverGround)) return false;
            if (!AverageGroundElevation.Equals(rec.AverageGroundElevation)) return false;
            // Time is compared only down to whole seconds, so 10:15:30.2 and 10:15:30.9 on the
            // same date count as equal.
            if (!this.TimeOfGpsEvent.Date.Equals(rec.TimeOfGpsEvent.Date)) return false;
            if (this.TimeOfGpsEvent.Hour != rec.TimeOfGpsEvent.Hour) return false;
            if (this.TimeOfGpsEvent.Minute != rec.TimeOfGpsEvent.Minute) return false;
            if (this.TimeOfGpsEvent.Second != rec.TimeOfGpsEvent.Second) return false;
            if (!string.Equals(Project, rec.Project)) return false;
            if (!string.Equals(Line, rec.Line)) return false;
            // The constructor leaves ImageFiles unset; an unset list equals only another unset one.
            if (ImageFiles == null || rec.ImageFiles == null) return ImageFiles == rec.ImageFiles;
            if (ImageFiles.Count != rec.ImageFiles.Count) return false;
            for (int i = 0; i < ImageFiles.Count; i++)
            {
                // Both elements have the static type ImageFile, so this resolves to
                // ImageFile.Equals(ImageFile) rather than the reference-based object overload.
                if (!ImageFiles.ElementAt(i).Equals(rec.ImageFiles.ElementAt(i))) return false;
            }
            return true;
        }

        /// <summary>
        /// Copies every field except ImageFiles, which the caller must set afterwards. Pose is
        /// assigned, not rebuilt, so if Pose3D is a reference type both records share the same pose
        /// object.
        /// </summary>
        public void CopyRecordPropertiesWithoutImageFiles(ImageRecord record)
        {
            this.FrameNumber = record.FrameNumber;
            this.Guid = record.Guid;
            this.RecordGuid = record.RecordGuid;
            this.EpsgProjectedCoordSystemKey = record.EpsgProjectedCoordSystemKey;
            this.Pose = record.Pose;
            this.TrackOverGround = record.TrackOverGround;
            this.AverageGroundElevation = record.AverageGroundElevation;
            this.TimeOfGpsEvent = record.TimeOfGpsEvent;
            this.Project = record.Project;
            this.Line = record.Line;
        }

        //---------------------------------------------------------------------------------------

        public uint FrameNumber { get; set; }
        public Guid Guid { get; set; }
        public Guid RecordGuid { get; set; }
        public string EpsgProjectedCoordSystemKey { get; set; }
        public Pose3D Pose { get; set; }
        public double TrackOverGround { get; set; }
        public double AverageGroundElevation { get; set; }
        public DateTime TimeOfGpsEvent { get; set; }
        public string Project { get; set; }
        public string Line { get; set; }
        public ICollection<ImageFile> ImageFiles { get; set; }
    }

    //=======================================================================================

    public class ImageRecordHelper
    {
        /// <summary>
        /// rangeStr must not be null, because ExtractRange calls Split on it. Malformed text throws
        /// before any record is examined. Records that are kept stay in their input order.
        /// </summary>
        public static ICollection<ImageRecord> Filter(ICollection<ImageRecord> records, string rangeStr)
        {
            var usedImgNumbers = ExtractRange(rangeStr);

            // in case no range is specified, return ALL records
            if (usedImgNumbers.Count == 0)
            {
                // The caller's own collection is returned here, not a copy, so later changes to
                // the result also change the input.
                return records;
            }

            var selectedRecords = new List<ImageRecord>();
            foreach (var record in records)
            {
                if (usedImgNumbers.Contains(record.FrameNumber))
                {
                    selectedRecords.Add(record);
                }
            }

            return selectedRecords;
        }

        /// <summary>
        /// Each record must have a non-null ImageFiles collection. The input records are never
        /// changed. Each kept record is a fresh ImageRecord whose file list holds the same
        /// ImageFile objects as the input.
        /// </summary>
        public static ICollection<ImageRecord> Filter(IEnumerable<ImageRecord> records, HashSet<InfoImageType> filterTypes)
        {
            var selectedRecords = new List<ImageRecord>();
            foreach (var record in records)
            {
                var selectedFiles = new List<ImageFile>();
                foreach (var file in record.ImageFiles)
                {
                    if (filterTypes.Contains(file.Type))
                    {
                        selectedFiles.Add(file);
                    }
                }

                // A record with no file of a requested type is dropped entirely. An empty
                // filterTypes set therefore yields an empty list.
                if (selectedFiles.Count > 0)
                {
                    var newRecord = new ImageRecord();
                    newRecord.CopyRecordPropertiesWithoutImageFiles(record);
                    newRecord.ImageFiles = selectedFiles;
                    selectedRecords.Add(newRecord);
                }
            }

            return selectedRecords;
        }

        /// <summary>
        /// Parses comma- or semicolon-separated numbers and inclusive hyphen ranges into a set, so
        /// duplicates collapse. For example, "1-3; 7,9-7" gives {1, 2, 3, 7}. Empty text or text
        /// made only of separators gives an empty set.
        /// </summary>
        public static HashSet<uint> ExtractRange(string rangeString)
        {
            var usedImgNumbers = new HashSet<uint>();
            char[] separators = { ',', ';' };
            char[] hyphen = { '-' };

            string[] ranges = rangeString.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            foreach (string rng in ranges)
            {
                string range = rng.Trim();
                if (range.Contains('-'))
                {
                    // Empty pieces are removed, so "-5" leaves a single element and throws, as
                    // does "1-2-3" with three elements. Surrounding spaces, as in "1 - 3", pass
                    // because uint.Parse accepts leading and trailing white space.
                    string[] range_elements = range.Split(hyphen, StringSplitOptions.RemoveEmptyEntries);
                    if (range_elements.Count() != 2)
                        throw new InvalidOperationException("Invalid rangeString <" + rangeString + "> received!");
                    // uint.Parse throws FormatException on non-digits and OverflowException on
                    // values above uint.MaxValue.
                    uint start_key = uint.Parse(range_elements.First());
                    uint end_key = uint.Parse(range_elements.Last());

                    // A reversed range such as "9-7" adds nothing.
                    for (ulong i = start_key; i <= end_key; i++)
                    {
                        // The cast never truncates, because i never exceeds end_key.
                        usedImgNumbers.Add((uint)i);
                    }
                }
                else
                {
                    // A lone entry must be a plain unsigned number; for example, "x" or "-" alone
                    // throws.
                    uint num = uint.Parse(range);
                    usedImgNumbers.Add(num);
                }
            }

            return usedImgNumbers;
        }
    }

    //=======================================================================================

    public class ShotImagery
    {
        public uint FrameNumber { get; set; }
        public Guid Guid { get; set; }
        /// <summary>
        /// Per-shot file path lists. Unlike ImageFile, they carry no camera calibration.
        /// </summary>
        public ICollection<string> DfiUncs { get; set; }
        public ICollection<string> DfcUncs { get; set; }
    }

    //=======================================================================================

    public interface IBuilder
    {
        IModel Create(out Status status, ICollection<ShotImagery> imagery, double avgGroundLevel);
        IModel Create(ICollection<ImageRecord> records);

        /// <summary>
        /// imagery is passed by ref, so an implementation may replace the caller's collection as
        /// well as fill dfcs.
        /// </summary>
        void AssignCollections(out IDictionary<string, IDictionary<string, Guid>> dfcs,
            ref ICollection<ShotImagery> imagery, uint numCollections, string path, string collectionNamePrefix);

        void AssignCollections(out IDictionary<string, IDictionary<string, Guid>> dfcs,
            ref ICollection<ImageRecord> records, uint numCollections, string path,
            string collectionNamePrefix);

        void GetCollectionAssignments(out IDictionary<string, IDictionary<string, Guid>> dfcs,
            string dfpUnc, int collectionNumber);

        void ScanShotImagery(out ICollection<ShotImagery> imagery, string dfiDirectory, string searchPattern,
            bool searchRecursively, bool takeImgNumberFromFilename);

        Status ScanImageRecords(out ICollection<ImageRecord> imagery, string dfiDirectory, string searchPattern,
            bool searchRecursively, double avgGroundLevel, bool takeImgNumberFromFilename);

        Status GetInfoImageFile(out ImageFile imageFile, string dfiFileName);

        Status GetImageLineNumber(out int lineNumber, string dfiFileName);
    }

    //=======================================================================================

    public static class ModelTypeDefinitions
    {
        /// <summary>
        /// These are compile-time constants, so their values are copied into referencing assemblies
        /// when those compile. A change here reaches another assembly only after that assembly is
        /// rebuilt.
        /// </summary>
        public const string Meta_PROJECT_TYPE_DRAGONFLY = "DragonFly";
        public const string Meta_PROJECT_TYPE_AT = "UltraMap-AT";
        public const string Meta_PROJECT_ULTRAMAP_RAD = "UltraMap-Radiometry";
        public const string Meta_PROJECT_ULTRAMAP_RAWQC = "UltraMap-RawQc";
    }
}
