/*
 * Orders records by CreateDate, then FileDate, both ascending; when both tie, the retry flag sorts
 * descending, so Y comes before N.
 */
using kr.go.ads.client;
using System;
using System.Collections.Generic;

namespace kr.go.ads.compare
{
    public class UpdateAscCompare : IComparer<ReceiveData>
    {
        public int Compare(ReceiveData arg1, ReceiveData arg2) 
        {
            int ret = arg1.CreateDate.CompareTo(arg2.CreateDate);

            if (ret == 0)
            {
                ret = arg1.FileDate.CompareTo(arg2.FileDate);
                if (ret == 0)
                {
                    ret = arg2.RetryYn.CompareTo(arg1.RetryYn);
                }
            }
            return ret;
        }
    }
}
