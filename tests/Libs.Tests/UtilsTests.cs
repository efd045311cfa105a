/*
 * Checks the utility types against results worked out by hand: point geometry, averages and
 * deviation, assignment solvers, enum descriptions, the video hash, small value types and SoftKey
 * helpers. Where the expected value is derived, the numbers show how the code must compute it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Libs;
using Xunit;

namespace Libs.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void PointGeometry()
        {
            Point a = new Point(0, 0);

            // Dist2 is the squared distance: 3² + 4² = 25, with no square root.
            Assert.Equal(25, a.Dist2(new Point(3, 4)));
            // √2 is 1.41421…, so an exact match with 1.414 means CalcDist rounds to three
            // decimals.
            Assert.Equal(1.414, a.CalcDist(new Point(1, 1)));
            // The exact midpoint of (-3, 1) and (0, 2) is (-1.5, 1.5), yet the expected point is
            // (-1, 1).
            Assert.Equal(new Point(-1, 1), new Point(-3, 1).MidPoint(new Point(0, 2)));
            // Angles run from 0 to 360: straight down gives 270 rather than -90, and the diagonal
            // (2, 2) gives 45.
            Assert.Equal(270, a.CalculateRelativeDegree(new Point(0, -1)));
            Assert.Equal(45, a.CalculateRelativeDegree(new Point(2, 2)));
            Assert.Equal(new System.Drawing.Point(3, 4), new Point(3, 4).Export());
            Assert.True(new Point(3, 4).Equals(new Point(3, 4)));
            Assert.False(new Point(3, 4).Equals(new Point(3, 5)));
        }

        [Fact]
        public void StatisticsMeansAndDeviation()
        {
            // Mean is 5, and the squared deviations 9+1+1+1+0+0+4+16 sum to 32. That sum is
            // divided by n-1 = 7, the sample form.
            Assert.Equal(Math.Sqrt(32.0 / 7), UtilsStatistics.ListStdev(new[] { 2, 4, 4, 4, 5, 5, 7, 9 }), 10);
            // Harmonic mean is 3 / (1 + 0.5 + 0.25) = 3 / 1.75. A zero element returns 0 instead
            // of dividing by zero.
            Assert.Equal(3 / 1.75, UtilsStatistics.GetHarmonicAvg(new[] { 1.0, 2.0, 4.0 }), 10);
            Assert.Equal(0, UtilsStatistics.GetHarmonicAvg(new[] { 0, 2 }));
            Assert.Equal(2.5, UtilsStatistics.GetArithmeticAvg(new[] { 1, 2, 3, 4 }));
            // An empty list gives NaN, since the mean is 0 / 0.
            Assert.True(double.IsNaN(UtilsStatistics.GetArithmeticAvg(new int[0])));
            // Elements that aren't numbers make ListStdev throw a plain Exception.
            Assert.Throws<Exception>(() => UtilsStatistics.ListStdev(new[] { Guid.NewGuid(), Guid.NewGuid() }));
        }

        [Fact]
        public void AssignmentsBeatTheGreedyChoice()
        {
            // Cost is the product of row and column factors 1, 2, 3. The anti-diagonal totals
            // 3+4+3 = 10, cheaper than the diagonal's 1+4+9 = 14.
            int[,] cost = { { 1, 2, 3 }, { 2, 4, 6 }, { 3, 6, 9 } };
            // The best profit is 9+8+1 = 18. Greedily taking the 9 at (1,1) leaves 7+1 and totals
            // only 17.
            int[,] profit = { { 7, 9, 1 }, { 8, 9, 2 }, { 1, 1, 1 } };

            Assert.Equal(new[] { Tuple.Create(0, 2), Tuple.Create(1, 1), Tuple.Create(2, 0) }, UtilsStatistics.MinimumAssignment(cost, 3));
            Assert.Equal(new[] { Tuple.Create(0, 1), Tuple.Create(1, 0), Tuple.Create(2, 2) }, UtilsStatistics.MaxAssignment(profit, 3));
            // MaxAssignment writes into the matrix it is given, so callers needing the original
            // values must pass a copy.
            Assert.Equal(0, profit[0, 1]);
        }

        [Fact]
        public void EnumDescriptionsBothWays()
        {
            // The Description text is returned when present. A member without one, like
            // RealTimeFilter, returns its name.
            Assert.Equal("Alta", EnumHelper.GetEnumDescription(FilterPriority.High));
            Assert.Equal("RealTimeFilter", EnumHelper.GetEnumDescription(FilterType.RealTimeFilter));
            // Lookup trims surrounding spaces. A description with no match, or any non-enum type,
            // throws ArgumentException.
            Assert.Equal(FilterPriority.Medium, EnumHelper.GetEnumByDescription<FilterPriority>(" Média "));
            Assert.Throws<ArgumentException>(() => EnumHelper.GetEnumByDescription<FilterPriority>("Urgente"));
            Assert.Equal(GCMsgType.GCMsgTypeItemDiffDesc, EnumHelper.GetEnumByDescription<GCMsgType>("Diferença do item - Desc"));
            Assert.Throws<ArgumentException>(() => EnumHelper.GetEnumDescription(5));
            Assert.Throws<ArgumentException>(() => EnumHelper.GetEnumByDescription<int>("5"));
        }

        [Fact]
        public void VideoHashVerifiesTheLoadedFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "v.avi"), new byte[] { 1, 2, 3, 4, 5 });
            // FilePath is relative. LoadFileData(dir) reads it from that folder, and until then
            // GenerateFileHash throws HashCheckException.
            Video v = new Video { FilePath = "v.avi" };

            Assert.Throws<HashCheckException>(() => v.GenerateFileHash());
            v.LoadFileData(dir);
            v.GenerateFileHash();
            Assert.True(v.VerifyHashFromVideo());
            // Changing one loaded byte makes verification fail, so the stored hash covers FileData
            // itself.
            v.FileData[2] = 9;
            Assert.False(v.VerifyHashFromVideo());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SmallValueTypeRules()
        {
            Period p = new Period(new DateTime(2024, 1, 1, 8, 0, 0), new DateTime(2024, 1, 1, 8, 1, 30));
            // 08:00:00 to 08:01:30 is 90 seconds.
            Assert.Equal(90, p.GetTimeDiff());
            // An End earlier than Start is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => p.End = new DateTime(2023, 1, 1));

            Assert.Equal("Masculino", new Operator { gender = Gender.Male }.genderFriendlyName);
            // An unset enum gives an empty friendly name, while an undefined value like 99 throws.
            Assert.Equal("", new Operator().genderFriendlyName);
            Assert.Throws<Exception>(() => new Operator { gender = (Gender)99 }.genderFriendlyName);
            Assert.Equal("Viúvo", new Operator { maritalStatus = MaritalStatus.Widower }.maritalStatusFriendlyName);
            Assert.Equal("Acima de 50", new Operator { ageRange = AgeRange.Age50up }.ageRangeFriendlyName);

            // With the flag true, blank text throws. With false, the third argument becomes Code.
            Assert.Throws<ArgumentException>(() => new ProductInfo(true, " ", null));
            Assert.Equal("7", new ProductInfo(false, "", "7").Code);

            Person person = new Person(PersonType.Customer);
            // IsSet stays false until name and informedTime are filled.
            Assert.False(person.IsSet());
            person.name = "Ana";
            person.informedTime = DateTime.Now.AddMinutes(-2);
            Assert.True(person.IsSet());
            // Two minutes have passed: expired against 60, not against 600, which fits an argument
            // in seconds.
            Assert.True(person.IsTimeoutExpired(60));
            Assert.False(person.IsTimeoutExpired(600));
        }

        [Fact]
        public void SoftKeyComputations()
        {
            // The hash is lowercase hex, while verifyMd5Hash accepts either case.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SoftKey.getMd5Hash("abc"));
            Assert.True(SoftKey.verifyMd5Hash("abc", "900150983CD24FB0D6963F7D28E17F72"));
            Assert.False(SoftKey.verifyMd5Hash("abd", "900150983cd24fb0d6963f7d28e17f72"));

            DateTime day = new DateTime(2024, 3, 5);
            // DateTimeToDays drops the time of day, so any hour maps back to midnight.
            Assert.Equal(SoftKey.DateTimeToDays(day), SoftKey.DateTimeToDays(day.AddHours(23)));
            Assert.Equal(day, SoftKey.DaysToDateTime(SoftKey.DateTimeToDays(day.AddHours(12))));

            // The MAC is 12 or more uppercase hex digits, or empty.
            Assert.Matches("^([0-9A-F]{12,})?$", SoftKey.GetMacAddress());

            string sig1 = SoftKey.GetHardwareSignature();
            // the 32-character hash padded to 48 bytes.
            Assert.Equal(48, Convert.FromBase64String(sig1).Length);
            Assert.Equal(sig1, SoftKey.GetHardwareSignature());
        }
    }
}
