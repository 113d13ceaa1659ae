/*
 * Tests how EntityMap pairs the entities of an identity range with those of another range by row,
 * and how TableCombinePartNumber builds part numbers from those pairs. It also tests how cached
 * entities are found in a row window through FileEntity and CommonDataCache, and how FileEntity
 * looks up configurations. Workbooks are built with TestWorkbook and read through the Cfg and Read
 * helpers of LogicTableTests. Map wraps the configurations in an editor so that EntityMap reads
 * the ranges itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.DataCache;
using Xunit;
using static Jalnovik.EDS.ExcelAddIn.Business.Base.Tests.LogicTableTests;
using static Jalnovik.EDS.ExcelAddIn.Business.Base.Tests.TestWorkbook;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Pairing the entities of two ranges by rows, part numbers from the pairs, and the entity cache.
    /// </summary>
    [Collection("Excel")]
    public class MapAndCacheTests
    {
        /// <summary>
        /// Empty subclasses give the tests instances of EditorInterface and FileEntity with no
        /// added behaviour.
        /// </summary>
        private class Editor : EditorInterface
        {
        }

        private class DesignFile : FileEntity
        {
        }

        private static EntityMap Map(bool identityIsTable, string other, params EpdRangeInfoDto[] configs)
        {
            // The editor gets every configuration and an empty CacheReadedData. The first
            // configuration's range becomes the identity side, and other names the range to pair
            // it with.
            var editor = new Editor { RangeConfigInfo = configs.ToList(), CacheReadedData = new Dictionary<string, object>() };
            return new EntityMap { DataSaver = editor, IdentityRange = configs[0].RangeFullInfo.Name, OtherRange = other, IdentityIsTable = identityIsTable };
        }

        [Fact]
        public void PartNumbersJoinThePartOfEachTableRowToItsPNResults()
        {
            // T1's table (rows 3 to 5) gives the PN results _01, _02 and NA, and T2 has no table.
            // P1 at row 2 and P2 at row 6 sit on the same rows as T1 and T2.
            new TestWorkbook("MpA")
                .Range("Tbl", 1, 1,
                    Row("ID", "TableType", "Condition", null, "PN"),
                    Row("T1", "PN", "Floor"),
                    Row(null, null, "1", null, "_01"),
                    Row(null, null, "2", null, "_02"),
                    Row(null, null, "3", null, "NA"),
                    Row("T2", "PN"))
                .Name("XLogic1", 2, 3, 4, 2).Name("SingleColumnConditionValue1", 2, 3, 4, 1)
                .Range("Part", 1, 7, Row("ID", "Code"), Row("P1", "ABC_"), Row(), Row(), Row(), Row("P2", "DEF"))
                .Open();
            var map = Map(false, "Part",
                Members(Cfg("MpA", "Tbl", "ConfigurableReader", 1, "PN", "*ID", "TableType", "Condition", "PN"), "TableType"),
                Members(Config("Part", "MpA", "ConfigurableReader", "*ID", "Code"), "Code"));

            // Each table entity is paired with the part on its row: T1 with P1, T2 with P2.
            var pairs = map.MappingOne2One();

            Assert.Equal(new[] { "T1:P1", "T2:P2" }, pairs.Select(p => p.Key.Data["ID"] + ":" + p.Value.Data["ID"]));
            // Worked through: P1's code ABC_ joined with _01 and _02 gives ABC01 and ABC02, and
            // the NA result adds nothing. T2 has no results, so P2's code DEF stands alone.
            Assert.Equal(new[] { "ABC01", "ABC02", "DEF" },
                new TableCombinePartNumber { PartNoPropName = "Code" }.CollectTableCombinePartNumber(pairs));

            // A part without a code: its PN results alone, and the other pairs still count.
            ((ConfigableEntity)pairs[0].Value).Code = null;
            // With no code, each PN result yields only the part after its underscore, 01 and 02.
            // P2's pair is unaffected.
            Assert.Equal(new[] { "01", "02", "DEF" },
                new TableCombinePartNumber { PartNoPropName = "Code" }.CollectTableCombinePartNumber(pairs));
        }

        [Fact]
        public void OneToOnePairsTheSplitYRowsOfATableWithTheItemsInside()
        {
            // T1's vertical table has result rows R:1 at row 3 and R:2 at rows 4 to 5. Two holds
            // two items inside T1's rows, and Three holds three.
            new TestWorkbook("MpY")
                .Range("XYTable", 1, 1,
                    Row("TNo", "Condition", null, null, null, null, null),
                    Row("T1", "Speed", null, "1", null, "2"),
                    Row(null, "R:1", null, "A", null, "B"),
                    Row(null, "R:2", null, "C", null, "D"),
                    Row())
                .Name("YLogic1", 2, 2, 4, 6).Name("SingleColumnConditionValue1", 2, 2, 3, 6)
                .Range("Two", 1, 9, Row("ID"), Row("P1"), Row("P2"), Row())
                .Range("Three", 1, 11, Row("ID"), Row("Q1"), Row("Q2"), Row("Q3"))
                .Open();
            var configs = new[]
            {
                Cfg("MpY", "XYTable", "XYTableReader", 3, null, "*TNo", "Condition"),
                Config("Two", "MpY", "ConfigurableReader", "*ID"),
                Config("Three", "MpY", "ConfigurableReader", "*ID")
            };

            // One2Many gives T1 with every item of Two inside its rows, while One2One keeps only
            // the first, P1.
            var many = Map(false, "Two", configs).MappingOne2Many().Single();
            Assert.Equal(new[] { "P1", "P2" }, many.Value.Select(e => e.Data["ID"]));
            Assert.Equal("P1", Map(false, "Two", configs).MappingOne2One().Single().Value.Data["ID"]);

            // With IdentityIsTable the table entity is replaced by its sub-entities, which are
            // paired in order with the items: rows 3 to 3 with P1, rows 4 to 5 with P2.
            var split = Map(true, "Two", configs).MappingOne2One();
            Assert.Equal(new[] { "{X=3,Y=3}:P1", "{X=4,Y=5}:P2" }, split.Select(p => p.Key.RowRange + ":" + p.Value.Data["ID"]));

            // Three has three items against two sub-entities, so One2One throws instead of pairing
            // only some of them.
            var error = Assert.Throws<Exception>(() => Map(true, "Three", configs).MappingOne2One());
            Assert.Equal("The numbers of sub-entities do not match.", error.Message);
        }

        [Fact]
        public void FileEntityFindsCachedEntitiesOfARangeInARowWindow()
        {
            // Row 5 has a Name but no ID, and S4 sits at row 6.
            new TestWorkbook("CcA")
                .Range("Steps", 1, 1, Row("ID", "Name"), Row("S1", "a"), Row("S2", "b"), Row("S3", "c"), Row(null, "d"), Row("S4", "e"))
                .Open();
            var config = Config("Steps", "CcA", "ConfigurableReader", "*ID", "Name");
            // IsHide 0 lets GetRangeConfigByFindName return this configuration. The last test
            // shows a configuration with IsHide 1 being left out.
            config.RangeFullInfo.IsHide = 0;
            CommonDataCache.Instance().SetRealData("Steps", Read<ConfigableEntity>(config));
            var file = new DesignFile { ConfigList = new List<EpdRangeInfoDto> { config } };

            // The window from row 3 to row 5 holds S2 and S3. S1 at row 2 and S4 at row 6 fall
            // outside it.
            var found = FileEntity.GetEntityListFromCache<ConfigableEntity>(file.GetRangeConfigByFindName("Steps"), new Point(3, 5));

            Assert.Equal(new[] { "S2", "S3" }, found.Select(e => e.Data["ID"]));
        }

        [Fact]
        public void RowWindowInTheLowerHalfIsWalkedBottomUp()
        {
            var rows = new[] { new Point(2, 2), new Point(3, 3), new Point(4, 5), new Point(6, 6) };
            CommonDataCache.Instance().SetRealData("Window", rows.Select(r => new EntityBase { RowRange = r }).ToList());

            // For the window 2 to 4, the entity spanning rows 4 to 5 is not returned, and the
            // other two come top-down.
            Assert.Equal(new[] { new Point(2, 2), new Point(3, 3) },
                CommonDataCache.Instance().FindEntitiesInRowRange<EntityBase>("Window", 2, 4).Select(e => e.RowRange));
            // For the window 4 to 7 the entities come bottom-up, (6,6) before (4,5).
            Assert.Equal(new[] { new Point(6, 6), new Point(4, 5) },
                CommonDataCache.Instance().FindEntitiesInRowRange<EntityBase>("Window", 4, 7).Select(e => e.RowRange));
            // A range name that is not in the cache gives an empty result, not an exception.
            Assert.Empty(CommonDataCache.Instance().FindEntitiesInRowRange<EntityBase>("NoSuchRange", 1, 9));
        }

        [Fact]
        public void FileEntityLooksUpConfigsAndTheirIdDependency()
        {
            var attach = Config("Param", "S", "ConfigurableReader");
            attach.RangeFullInfo.IDDependRange = "Owner";
            var owner = Config("Owner", "S", "ConfigurableReader");
            owner.RangeFullInfo.IsHide = 0;
            var hidden = Config("Other", "S", "ConfigurableReader");
            hidden.RangeFullInfo.FindName = "Owner";
            hidden.RangeFullInfo.IsHide = 1;
            var file = new DesignFile { ConfigList = new List<EpdRangeInfoDto> { attach, owner, hidden } };

            // The name matches after the spaces around it are trimmed.
            Assert.Same(owner, file.GetRangeConfigByName(" Owner "));
            // Only the visible configuration is returned for the find name; the list form below
            // also returns the hidden one.
            Assert.Equal(new[] { owner }, file.GetRangeConfigByFindName("Owner"));
            Assert.Equal(new[] { owner, hidden }, file.GetRangeConfigListByFindName("Owner"));
            // attached when any of the ranges is the one its ID column depends on
            Assert.True(file.CheckAttachRangeConfig(attach, new List<EpdRangeInfoDto> { owner, hidden }));
            // owner has no ID dependency, so it is not attached through attach's range.
            Assert.False(file.CheckAttachRangeConfig(owner, new List<EpdRangeInfoDto> { attach }));
        }
    }
}
