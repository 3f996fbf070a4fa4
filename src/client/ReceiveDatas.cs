/*
 * Collects the outcome of one receive call: the request parameters that ADSReceiver.paramCheck
 * copies in, the numeric Result and server code, the count headers and the list of ReceiveData
 * records. Callers check Result and ResCode to tell failure from success, then read the records
 * either in arrival order or sorted by one of the comparers.
 */
using kr.go.ads.compare;
using System;
using System.Collections.Generic;

namespace kr.go.ads.client
{
    public class ReceiveDatas
    {

        private String reqCntc;
        private String reqAppKey;
        private String reqDateGb;
        private String reqRetryIn;
        private String reqDt;
        private String reqDtTo;

        /// <summary>
        /// 0 on success; otherwise a paramCheck code, -1, 2000 or an HTTP status, depending on
        /// where ADSReceiver stopped.
        /// </summary>
        private int result;

        /// <summary>
        /// Default code until validation or the response sets one; getResMsg has no entry for it
        /// and returns the fallback message.
        /// </summary>
        private String resCode = "E1999";

        /// <summary>
        /// Copied from the response headers; ResTotalCnt also set how many entries were read.
        /// </summary>
        private int resTotalCnt;
        private int resNormalCnt;
        private int resRetryCnt;
	
	    private List<ReceiveData> list;
	    public ReceiveDatas()
		{
			// The field is always null at this point, so every new instance gets its own empty
			// list.
			if(list == null)
			{
				list = new List<ReceiveData>();
			}
		}
	

        public String ReqCntc
        {
            get
            {
                return this.reqCntc;
            }

            set
            {
                this.reqCntc = value;
            }

        }

        public String ReqAppKey
        {
            get
            {
                return this.reqAppKey;
            }

            set
            {
                this.reqAppKey = value;
            }

        }

        public String ReqDateGb
        {
            get
            {
                return this.reqDateGb;
            }

            set
            {
                this.reqDateGb = value;
            }

        }

        public String ReqRetryIn
        {
            get
            {
                return this.reqRetryIn;
            }

            set
            {
                this.reqRetryIn = value;
            }

        }

        public String ReqDt
        {
            get
            {
                return this.reqDt;
            }

            set
            {
                this.reqDt = value;
            }

        }

        public String ReqDtTo
        {
            get
            {
                return this.reqDtTo;
            }

            set
            {
                this.reqDtTo = value;
            }

        }

        public int Result
        {
            get
            {
                return this.result;
            }

            set
            {
                this.result = value;
            }

        }

        public int ResTotalCnt
        {
            get
            {
                return this.resTotalCnt;
            }

            set
            {
                this.resTotalCnt = value;
            }

        }

        public int ResNormalCnt
        {
            get
            {
                return this.resNormalCnt;
            }

            set
            {
                this.resNormalCnt = value;
            }

        }

        public int ResRetryCnt
        {
            get
            {
                return this.resRetryCnt;
            }

            set
            {
                this.resRetryCnt = value;
            }

        }

        public String ResCode
        {
            get
            {
                return this.resCode;
            }

            set
            {
                this.resCode = value;
            }

        }
	
	    public void Add(ReceiveData receiveData)
	    {
		    list.Add(receiveData);
	    }
	
	    /// <summary>
	    /// Returns the live list rather than a copy, so changes made by the caller affect this
	    /// object.
	    /// </summary>
	    public List<ReceiveData> getReceiveDatas()
	    {
		    return list;
	    }
	
	    public String getResMsg()
	    {
		    // Same code-to-message mapping as ReceiveData.getResMsg, applied to the response-level
		    // code.
		    String msg = "";
	
		    if ("P0000".Equals(resCode))
		    {
			    msg = "정상 반영";
		    }
		    else if ("P1000".Equals(resCode))
		    {
			    msg = "최신 상태입니다. 대상 파일이 없습니다.";
		    }
	
		    else if ("E0001".Equals(resCode))
		    {
			    msg = "승인키를 확인하세요.(승인키 정보 오류)";
		    }
		    else if ("E0002".Equals(resCode))
		    {
			    msg = "승인되지 않은 사이트입니다.";
		    }
		    else if ("E0003".Equals(resCode))
		    {
			    msg = "정상적인 경로로 접속하시기 바랍니다.";
		    }
		    else if ("E0004".Equals(resCode))
		    {
			    msg = "업데이트서버 신청이 필요합니다.";
		    }
		    else if ("E0005".Equals(resCode))
		    {
			    msg = "서버의 응답이 없습니다. 잠시후 시도해 주세요.";
		    }
	
		    else if ("E1001".Equals(resCode))
		    {
			    msg = "해당 파일이 없습니다.";
		    }
		    else if ("E1002".Equals(resCode))
		    {
			    msg = "요청자료 구분코드가 필요합니다.";
		    }
		    else if ("E1003".Equals(resCode))
		    {
			    msg = "승인키가 필요합니다.(승인키 입력누락)";
		    }
		    else if ("E1004".Equals(resCode))
		    {
			    msg = "요청기간이 최대 기일을 초과 하였습니다.(MAX 10일)";
		    }
		    else if ("E1005".Equals(resCode))
		    {
			    msg = "시스템 에러 : 응답메시지 생성 오류";
		    }
		    else if ("E1006".Equals(resCode))
		    {
			    msg = "월, 일 변동구분 값을 확인하세요.";
		    }
		    else if ("E1007".Equals(resCode))
		    {
			    msg = "요청일자는 YYYYMMDD 형식입니다.";
		    }
		    else if("E1008".Equals(resCode))
		   {
		    	msg = "제공할 데이터가 없습니다. 제공할 파라미터가 등록되어있지 않습니다.";
		   }
		   else if("P1999".Equals(resCode))
		   {
		    	msg = "관리자에게 문의하세요.(1588-0061)";
		   }
		   else
		   {
				msg = "관리자에게 문의하세요.(1588-0061)";		    
		   }
	       return msg;
	    }


	    public List<ReceiveData> getReceiveDatas(int order)
	    {
		    // Sorts the list in place, so later calls to getReceiveDatas() also see the new order;
		    // an unknown order value leaves the list unchanged. List.Sort is not stable, so
		    // records that compare equal may change places.
		    IComparer<ReceiveData> comparator = null;
	
		    if(order == ADSUtils.MAKE_ASC)
		    {
			    comparator = new MakeAscCompare();
		    }
		    else if(order == ADSUtils.MAKE_DESC)
		    {
			    comparator = new MakeDescCompare();
		    }
		    else if(order == ADSUtils.FILE_ASC)
		    {
			    comparator = new FileAscCompare();
		    }
		    else if(order == ADSUtils.UPDATE_ASC)
		    {
			    comparator = new UpdateAscCompare();
		    }
		    if(comparator != null) list.Sort(comparator);
		    return list;
	    }
		
    }
}
