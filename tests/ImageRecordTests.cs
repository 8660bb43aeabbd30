/*
 * Pins down how image files and records compare by value and how the helper narrows a record list
 * by frame range or by image type. Two builders make fully populated files and records, so each
 * test changes one value and checks that equality or filtering reacts to it. Range parsing is
 * checked for accepted forms, including the top of the uint range, and for the exceptions thrown
 * on bad entries.
 */
using Microsoft.UltraCam.Core.Managed;
using Microsoft.UltraCam.Dfp.Managed;
using Microsoft.UltraCam.DragonFly.Managed.AbsLibWrp;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ImageRecordTests
{
    private static ImageFile MakeFile(string path, InfoImageType type)
    {
        var file = new ImageFile { CameraSerialId = "cam-1", PrincipalDistanceMm = 100.5, Type = type,
            DfiUnc = path, DfcUnc = path + ".dfc" };
        // The angles are set so a test can change just one of them and see equality fail.
        file.Eccentricity.Orientation.Angles = new Vector3D { X = 0.1, Y = 0.2, Z = 0.3 };
        return file;
    }

    private static ImageRecord MakeRecord(uint frame, params ImageFile[] files)
    {
        // The time carries 100 ms, which lets a test add milliseconds without crossing into the
        // next second.
        var record = new ImageRecord { FrameNumber = frame, EpsgProjectedCoordSystemKey = "EPSG:32633",
            Project = "p", Line = "L1", TimeOfGpsEvent = new DateTime(2026, 5, 1, 10, 0, 0, 100),
            ImageFiles = files.ToList() };
        record.Pose.Position.Coordinates = new Vector3D { X = 500000, Y = 5300000, Z = 1500 };
        return record;
    }

    [Fact]
    public void ImageFileEqualsComparesEveryValue()
    {
        Assert.True(MakeFile("a.dfi", InfoImageType.Color).Equals(MakeFile("a.dfi", InfoImageType.Color)));
        Assert.False(MakeFile("a.dfi", InfoImageType.Color).Equals(MakeFile("b.dfi", InfoImageType.Color)));
        var turned = MakeFile("a.dfi", InfoImageType.Color);
        turned.Eccentricity.Orientation.Angles = new Vector3D { X = 0.1, Y = 0.2, Z = 0.4 };
        Assert.False(MakeFile("a.dfi", InfoImageType.Color).Equals(turned));
        Assert.False(MakeFile("a.dfi", InfoImageType.Color).Equals((ImageFile)null));
    }

    [Fact]
    public void ImageRecordEqualsIgnoresFractionsOfASecondAndKeepsFileOrder()
    {
        var a = MakeFile("a.dfi", InfoImageType.Color);
        var b = MakeFile("b.dfi", InfoImageType.Panchromatic);
        var later = MakeRecord(1, a, b);
        // 100 ms plus 800 ms is 900 ms, still inside the same second, so the records stay equal.
        later.TimeOfGpsEvent = later.TimeOfGpsEvent.AddMilliseconds(800);
        Assert.True(MakeRecord(1, a, b).Equals(later));
        // One more second changes the whole-second part, so the records now differ.
        later.TimeOfGpsEvent = later.TimeOfGpsEvent.AddSeconds(1);
        Assert.False(MakeRecord(1, a, b).Equals(later));
        // The same files in reverse order make a different record.
        Assert.False(MakeRecord(1, a, b).Equals(MakeRecord(1, b, a)));
    }

    [Fact]
    public void FilterByRangeKeepsFramesInInputOrder()
    {
        var records = new List<ImageRecord> { MakeRecord(9), MakeRecord(3), MakeRecord(5), MakeRecord(8) };
        var kept = ImageRecordHelper.Filter(records, "8-9, 3");
        // Frames 9, 3 and 8 fall in 8-9 or 3 and come back in their input order, not sorted, while
        // 5 is dropped.
        Assert.Equal(new uint[] { 9, 3, 8 }, kept.Select(r => r.FrameNumber));
        // An empty range hands back the very same list instance.
        Assert.Same(records, ImageRecordHelper.Filter(records, ""));
    }

    [Fact]
    public void FilterByTypeCopiesRecordsWithOnlyTheWantedFiles()
    {
        var both = MakeRecord(1, MakeFile("1.dfi", InfoImageType.Color), MakeFile("1p.dfi", InfoImageType.Panchromatic));
        var panOnly = MakeRecord(2, MakeFile("2p.dfi", InfoImageType.Panchromatic));
        var kept = ImageRecordHelper.Filter(new[] { both, panOnly }, new HashSet<InfoImageType> { InfoImageType.Color });
        var record = Assert.Single(kept);
        // The kept record is a new object with the same header values, and the pan-only record is
        // dropped entirely.
        Assert.NotSame(both, record);
        Assert.Equal(both.FrameNumber, record.FrameNumber);
        Assert.Equal(both.Line, record.Line);
        Assert.Equal(both.TimeOfGpsEvent, record.TimeOfGpsEvent);
        Assert.Equal("1.dfi", Assert.Single(record.ImageFiles).DfiUnc);
        // The source record still has both of its files after filtering.
        Assert.Equal(2, both.ImageFiles.Count);
    }

    [Fact]
    public void ExtractRangeParsesEntriesAndRanges()
    {
        // Commas and semicolons both separate entries, spaces are allowed, and 7-9 includes both
        // of its ends.
        Assert.Equal(new HashSet<uint> { 3, 7, 8, 9, 12 }, ImageRecordHelper.ExtractRange("3, 7-9; 12"));
        // A range ending at uint.MaxValue must still include that top value.
        Assert.Equal(new HashSet<uint> { uint.MaxValue - 1, uint.MaxValue },
            ImageRecordHelper.ExtractRange("4294967294-4294967295"));
    }

    [Fact]
    public void ExtractRangeRejectsBadEntries()
    {
        // A range with no upper bound throws InvalidOperationException, while an entry that is not
        // a number throws FormatException.
        Assert.Throws<InvalidOperationException>(() => ImageRecordHelper.ExtractRange("5-"));
        Assert.Throws<FormatException>(() => ImageRecordHelper.ExtractRange("x"));
    }
}
