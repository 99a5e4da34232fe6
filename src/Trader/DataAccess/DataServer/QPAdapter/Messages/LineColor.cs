/*
 * Line colors Blue through Purple are coded 0–4, with None at 5.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages
{
	public enum LineColor
	{
		Blue   = 0x000,	 
		Red    = 0x001, 
		Green  = 0x002, 
		Yellow = 0x003, 
		Purple = 0x004,
		None   = 0x005,	
	}
}
