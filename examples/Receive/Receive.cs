/*
 * Command-line example that saves received files under the folder given as the second argument, in
 * a YYYYMMDD subfolder, through either the retry or the address call of ADSReceiver. It then
 * prints the result code, message and counts, and lists each file in UPDATE_ASC order.
 */
using kr.go.ads.client;
using System;

namespace kr.go.ads.examples
{
    // addr <folder> <app_key> <date_gb> <cntc_cd> <retry_in> <req_dt> <req_dt2>
    // retry <folder> <app_key> <date_gb> <cntc_cd>
    public class Receive
    {
        public static void Main(String[] args)
        {
            ADSReceiver receiver = new ADSReceiver();
            receiver.setFilePath(args[1]);
            receiver.setCreateDateDirectory(ADSUtils.YYYYMMDD);

            // Any first argument other than exactly "retry" takes the address path, which also
            // reads args[5] to args[7].
            ReceiveDatas result = "retry".Equals(args[0])
                ? receiver.receiveRetry(args[2], args[3], args[4])
                : receiver.receiveAddr(args[2], args[3], args[4], args[5], args[6], args[7]);

            Console.WriteLine("Result " + result.Result + ", " + result.ResCode + ": " + result.getResMsg());
            Console.WriteLine("total " + result.ResTotalCnt + ", normal " + result.ResNormalCnt + ", retry " + result.ResRetryCnt);
            foreach (ReceiveData data in result.getReceiveDatas(ADSUtils.UPDATE_ASC))
            {
                Console.WriteLine(data.FileName + " " + data.FileSize + " " + data.FileDate + " " + data.CreateDate
                    + " " + data.RetryYn + " " + data.FilePath);
            }
        }
    }
}
