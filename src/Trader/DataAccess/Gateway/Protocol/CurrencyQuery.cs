/*
 * Builds a getcurrentcurrencyrates list query that asks for currency, rate, master currency and
 * FCM id, limited to the given FCM ids; CurrencyResponse reads the answer by the same column
 * names.
 */
using System.Linq;
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public class CurrencyQuery : C2SQueryMessage
    {
        private readonly int[] _fcmIds;

        public CurrencyQuery(System.Collections.Generic.IEnumerable<int> fcmIds)
        {

            // Copied at construction, so later changes to the caller's sequence do not alter the
            // query; FCMIDs hands out this same array.
            _fcmIds = fcmIds.ToArray();
        }

        public int[] FCMIDs
        {
            get
            {
                return _fcmIds;
            }
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            QLISTType lt = new QLISTType();
            lt.qtype = "getcurrentcurrencyrates";
            lt.QCOLUMN = new QCOLUMNType[4] {createColumn("currency"),createColumn("rate"),createColumn("mastercurrency"),createColumn("fcmid")}; 

            QLISTFLTType lft = new QLISTFLTType();
            lt.QLISTFLT = lft;

            lft.QFLTEXPR = new QFLTEXPRType();

            // One eq leaf per id, joined by or: ids 3 and 7 give fcmid eq "3" or fcmid eq "7". An
            // empty list yields an or node with no children.
            QFLTNODEType node = new QFLTNODEType();
            node.nodeop = QFLTNODETypeNodeop.or;
            node.QFLTEXPR = new QFLTEXPRType[_fcmIds.Length];
            lft.QFLTEXPR.Item = node;          

            for (int i = 0; i < _fcmIds.Length; ++i)
            {
                QFLTLEAFType leaf = new QFLTLEAFType();
                node.QFLTEXPR[i] = new QFLTEXPRType();
                node.QFLTEXPR[i].Item = leaf;
                leaf.colname = "fcmid";
                leaf.leafop = QFLTLEAFTypeLeafop.eq;
                leaf.value = _fcmIds[i].ToString();
            }

            lt.QLISTSORT = null;
            _rawMessage = lt;

            return base.CreateDoc();
        }
    }
}
