/*
 * Orders ReceiveData by CreateDate, latest first, by comparing the second argument against the
 * first.
 */
using kr.go.ads.client;
using System;
using System.Collections.Generic;

namespace kr.go.ads.compare
{
    public class MakeDescCompare : IComparer<ReceiveData>
    {
        public int Compare(ReceiveData arg1, ReceiveData arg2) 
        {
            return arg2.CreateDate.CompareTo(arg1.CreateDate);
        }
    }
}
