/*
 * Tests for the PRSB_LIB rules the screens rely on: ROC date and month strings, the ten-digit
 * net-pay field, the ENCODE check code, account-number checks and formats, and choosing the backup
 * kind by file extension.
 */
using System;
using System.Data;
using PRSB.Library;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>The rules of PRSB_LIB that the screens rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void RocDatesAndMonths()
        {
            // The ROC year is 2024 − 1911 = 113, so the date reads 1130315.
            Assert.Equal("1130315", PRSB_LIB.GetDateString(new DateTime(2024, 3, 15), SystemDateTimeType.ChineseDate));
            // 2010 − 1911 = 99, padded to three digits as 099.
            Assert.Equal("0991231", PRSB_LIB.GetDateString(new DateTime(2010, 12, 31), SystemDateTimeType.ChineseDate));
            Assert.Equal(PRSB_LIB.GetDateString(DateTime.Today, SystemDateTimeType.ChineseDate), PRSB_LIB.GetSystemDateTime(SystemDateTimeType.ChineseDate));
            // Seven characters give yyy/mm/dd and five give yyy/mm. Any other input is returned as
            // it is.
            Assert.Equal("113/03/15", PRSB_LIB.SetDateFormat("1130315"));
            Assert.Equal("113/02", PRSB_LIB.SetDateFormat("11302"));
            Assert.Equal("abc", PRSB_LIB.SetDateFormat("abc"));
            // A month is five digits with its last two from 01 to 12.
            Assert.True(PRSB_LIB.CheckMonth("11312"));
            Assert.True(PRSB_LIB.CheckMonth("11301"));
            Assert.False(PRSB_LIB.CheckMonth("11313"));
            Assert.False(PRSB_LIB.CheckMonth("11300"));
            Assert.False(PRSB_LIB.CheckMonth("1131"));
            Assert.False(PRSB_LIB.CheckMonth("11a12"));
        }

        [Fact]
        public void NetPayIsTenDigitsOfCents()
        {
            // Dollars become cents in ten digits: 42000 × 100 = 4200000, padded to 0004200000.
            Assert.Equal("0004200000", PRSB_LIB.GetNetPayString("42000"));
            Assert.Equal("0000000100", PRSB_LIB.GetNetPayString("1"));
            Assert.Equal("9999999900", PRSB_LIB.GetNetPayString("99999999"));
        }

        [Fact]
        public void EncodeChangesWithAnyRecord()
        {
            DataTable table = PRSB_LIB.InitialPayTable();
            // Eleven fields per row, in the column order of InitialPayTable.
            table.Rows.Add("033", "0001234", "      ", "01234567", "1150105", "0007001", "0000011", "A123456789", "0000010000", "   ", "            ");
            table.Rows.Add("033", "0001234", "      ", "01234567", "1150105", "0007001", "0000012", "B123456789", "0000020000", "   ", "            ");
            string code = PRSB_LIB.GetEncode(table);
            Assert.Matches("^[0-9]+$", code);
            // The same rows in a copied table give the same code.
            Assert.Equal(code, PRSB_LIB.GetEncode(table.Copy()));

            DataTable changed = table.Copy();
            // A one-cent change alters the code but not its length.
            changed.Rows[1]["NETPAY"] = "0000020001";
            Assert.NotEqual(code, PRSB_LIB.GetEncode(changed));
            Assert.Equal(code.Length, PRSB_LIB.GetEncode(changed).Length);

            // The same rows in swapped order give another code, so order counts.
            DataTable swapped = table.Clone();
            swapped.ImportRow(table.Rows[1]);
            swapped.ImportRow(table.Rows[0]);
            Assert.NotEqual(code, PRSB_LIB.GetEncode(swapped));

            DataTable fewer = table.Copy();
            fewer.Rows.RemoveAt(1);
            Assert.NotEqual(code, PRSB_LIB.GetEncode(fewer));
        }

        [Fact]
        public void AccountNumbersAreOneToSevenDigits()
        {
            // One to seven digits are accepted; empty input, eight digits and a hyphen are
            // refused.
            Assert.True(PRSB_LIB.CheckAcctNo("7"));
            Assert.True(PRSB_LIB.CheckAcctNo("1234567"));
            Assert.False(PRSB_LIB.CheckAcctNo(""));
            Assert.False(PRSB_LIB.CheckAcctNo("12345678"));
            Assert.False(PRSB_LIB.CheckAcctNo("123-456"));
            // The hyphen goes before the last digit.
            Assert.Equal("123456-7", PRSB_LIB.SetAcctNo("1234567"));
            Assert.Equal("1234567-8", PRSB_LIB.SetGiroNo("12345678"));
        }

        [Fact]
        public void BackupKindFollowsTheExtension()
        {
            // Only the extension decides, in any case; .bz is New, .arj is Old, and anything else,
            // such as .bak, is mdb.
            Assert.Equal(DataAccessType.New, PRSB_LIB.CheckDataAccessType("/backup/PRSB.BZ"));
            Assert.Equal(DataAccessType.Old, PRSB_LIB.CheckDataAccessType("PRSB.arj"));
            Assert.Equal(DataAccessType.mdb, PRSB_LIB.CheckDataAccessType("PRSB.mdb"));
            Assert.Equal(DataAccessType.mdb, PRSB_LIB.CheckDataAccessType("PRSB.bak"));
        }
    }
}
