using kr.go.ads.client;
using System;
using System.Linq;
using Xunit;

namespace kr.go.ads.Tests
{
    public class RulesTests
    {
        private static ReceiveData entry(String name, String createDate, String fileDate, String retryYn)
        {
            ReceiveData data = new ReceiveData();
            data.FileName = name;
            data.CreateDate = createDate;
            data.FileDate = fileDate;
            data.RetryYn = retryYn;
            return data;
        }

        [Fact]
        public void getReceiveDatasSortsByTheOrderAsked()
        {
            ReceiveDatas datas = new ReceiveDatas();
            datas.Add(entry("c", "20261103", "20261201", "N"));
            datas.Add(entry("a", "20261101", "20261203", "N"));
            datas.Add(entry("b", "20261102", "20261202", "N"));
            // a-retry ties with a on both dates and is added last.
            datas.Add(entry("a-retry", "20261101", "20261203", "Y"));

            Assert.Equal(new[] { "20261101", "20261101", "20261102", "20261103" },
                datas.getReceiveDatas(ADSUtils.MAKE_ASC).Select(d => d.CreateDate));
            Assert.Equal(new[] { "20261103", "20261102", "20261101", "20261101" },
                datas.getReceiveDatas(ADSUtils.MAKE_DESC).Select(d => d.CreateDate));
            Assert.Equal(new[] { "20261201", "20261202", "20261203", "20261203" },
                datas.getReceiveDatas(ADSUtils.FILE_ASC).Select(d => d.FileDate));
            // UPDATE_ASC is expected to put the retry entry ahead of its normal twin, despite the
            // tie and its later insertion.
            Assert.Equal(new[] { "a-retry", "a", "b", "c" },
                datas.getReceiveDatas(ADSUtils.UPDATE_ASC).Select(d => d.FileName));
            // The number 4 is expected to give the same order as UPDATE_ASC.
            Assert.Equal(new[] { "a-retry", "a", "b", "c" }, datas.getReceiveDatas(4).Select(d => d.FileName));
        }

        [Fact]
        public void callerMistakesAreAnsweredWithoutARequest()
        {
            ADSReceiver receiver = new ADSReceiver();

            // Each call gets one argument wrong and keeps the rest valid, so each expected code
            // points at that argument.
            ReceiveDatas noKey = receiver.receiveAddr(null, "D", "100001", "N", "", "");
            ReceiveDatas badDateGb = receiver.receiveAddr("key", "X", "100001", "N", "", "");
            ReceiveDatas shortCntc = receiver.receiveAddr("key", "D", "10001", "N", "", "");
            ReceiveDatas retryBadDateGb = receiver.receiveRetry("key", "X", "100001");

            Assert.Equal(new object[] { 1, "E0001" }, new object[] { noKey.Result, noKey.ResCode });
            Assert.Equal(new object[] { 1006, "E1006" }, new object[] { badDateGb.Result, badDateGb.ResCode });
            Assert.Equal(new object[] { 1002, "E1002" }, new object[] { shortCntc.Result, shortCntc.ResCode });
            // receiveRetry is expected to answer a bad date_gb with -1, not with receiveAddr's
            // 1006.
            Assert.Equal(-1, retryBadDateGb.Result);
        }

        [Fact]
        public void repalceDateFormatReadsEightAndSixDigitDates()
        {
            Assert.Equal("2026/12/15", ADSUtils.repalceDateFormat("20261215", "YYYY/MM/DD"));
            // A six-digit "202612" is read as year and month, and the day is filled in as 01.
            Assert.Equal("20261201", ADSUtils.repalceDateFormat("202612", "YYYYMMDD"));
            Assert.Equal("261215", ADSUtils.repalceDateFormat("261215", "YYMMDD"));
            // The same length is read as YYMMDD here: "261215" gets the century 20 when widened to
            // a four-digit year.
            Assert.Equal("20261215", ADSUtils.repalceDateFormat("261215", "YYYYMMDD"));
        }
    }
}
