namespace QUAREVIA.Trader.DataAccess.Gateway {
}
