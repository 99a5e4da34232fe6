namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// A query of a data list (QLIST): its type, its columns and its filters.
    /// </summary>
    public class DataListQueryMessage : C2SQueryMessage
    {
        private readonly QLISTType _list;

        public DataListQueryMessage(QLISTType list)
        {
            _list = list;
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            // Assigned on every CreateDoc call, just before the base builds the document.
            _rawMessage = _list;
            return base.CreateDoc();
        }
    }
}
