namespace SE.Utility
{
	using DataBase;

	/// <summary>
	/// お問い合わせＩＤ: the id a player quotes to support.
	/// </summary>
	public class userIdSerialize
	{
		/// <summary>
		/// The user id in ten digits, zero-padded, so support reads the user id straight back.
		/// </summary>
		public string getUserId(UsrEntry usrEntry)
		{
			return usrEntry.user_id.ToString("D10");
		}
	}
}
