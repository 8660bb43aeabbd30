/*
 * Builds four image records in code, narrows them by a frame range taken from the command line,
 * prints the frame numbers kept, then narrows those again to their color files and prints each
 * one. The range filter runs first because its result feeds the type filter, and a failure there
 * ends the run with exit code 1. Records come from a deterministic builder, so building the same
 * frame twice gives equal values, which the last checks use to show value equality.
 */
using Microsoft.UltraCam.Core.Managed;
using Microsoft.UltraCam.Dfp.Managed;
using Microsoft.UltraCam.DragonFly.Managed.AbsLibWrp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Example
{
    // selects, filters and compares a handful of image records built in code
    public class Program
    {
        /// <summary>
        /// Takes the range string from the first argument; with none, all records are kept.
        /// </summary>
        public static int Main(string[] args)
        {
            var records = new List<ImageRecord>();
            // Frames 1 to 4 inclusive; frames 1 and 3 also get a panchromatic file next to their
            // color one.
            for (uint frame = 1; frame <= 4; frame++)
            {
                records.Add(MakeRecord(frame));
            }

            ICollection<ImageRecord> selected;
            // Any exception while filtering by range is printed on standard error and becomes exit
            // code 1; the tests expect entries such as x or 5- to throw.
            try
            {
                selected = ImageRecordHelper.Filter(records, args.Length > 0 ? args[0] : "");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Console.WriteLine("Records in range: " + string.Join(", ", selected.Select(r => r.FrameNumber)));

            var colorTypes = new HashSet<InfoImageType> { InfoImageType.Color };
            Console.WriteLine("Color files only:");
            // The type filter yields copies holding only color files. The tests expect a record
            // with no wanted file to be dropped and the source record to keep all its files.
            foreach (var record in ImageRecordHelper.Filter(selected, colorTypes))
            {
                foreach (var file in record.ImageFiles)
                {
                    Console.WriteLine("  " + record.FrameNumber + ": " + file.Type + " " + file.DfiUnc);
                }
            }

            // True because MakeRecord gives frame 1 the same values each time, and the tests
            // expect Equals to compare every value.
            Console.WriteLine("Record 1 equals a record built with the same values: " + records[0].Equals(MakeRecord(1)));
            Console.WriteLine("Record 1 equals record 2: " + records[0].Equals(records[1]));
            return 0;
        }

        /// <summary>
        /// Builds the same record for the same frame number: a color file, and a panchromatic one
        /// for odd frames.
        /// </summary>
        private static ImageRecord MakeRecord(uint frame)
        {
            // Every value derives from the frame, so frame 3 gets a Guid ending in 000000000003
            // and a seconds value of 6.
            var record = new ImageRecord
            {
                FrameNumber = frame,
                Guid = new Guid("00000000-0000-0000-0000-" + frame.ToString("D12")),
                TimeOfGpsEvent = new DateTime(2026, 5, 1, 10, 0, (int)frame * 2),
                Project = "Survey",
                Line = "Line1",
                EpsgProjectedCoordSystemKey = "EPSG:32633",
                ImageFiles = new List<ImageFile>()
            };
            // Frame 3 sits at X = 500300, so each frame lies 100 further along X.
            record.Pose.Position.Coordinates = new Vector3D { X = 500000 + 100 * frame, Y = 5300000, Z = 1500 };
            record.ImageFiles.Add(MakeFile(frame + "_color.dfi", InfoImageType.Color));
            if (frame % 2 == 1)
            {
                record.ImageFiles.Add(MakeFile(frame + "_pan.dfi", InfoImageType.Panchromatic));
            }
            return record;
        }

        private static ImageFile MakeFile(string path, InfoImageType type)
        {
            return new ImageFile { CameraSerialId = "cam-1", DfiUnc = path, Type = type };
        }
    }
}
