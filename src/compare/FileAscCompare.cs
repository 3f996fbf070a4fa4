/*
 * Orders records by ascending FileDate string; for equal-length digit strings this is numeric
 * order.
 */
using kr.go.ads.client;
using System;
using System.Collections.Generic;

namespace kr.go.ads.compare
{
    public class FileAscCompare : IComparer<ReceiveData>
    {
        public int Compare(ReceiveData arg1, ReceiveData arg2) 
        {
            return arg1.FileDate.CompareTo(arg2.FileDate);
        }
    }
}
