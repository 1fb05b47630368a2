/*
 * Builds the asset bundle and asset names for sound effects, character voices and gacha data.
 */
using UnityEngine;

public class ABFileName
{

	//サウンド
	public static string NameABSoundClipSe()
	{
		// リソース/AB/sound/se
		return "sound/se";
	}
	public static string NameASSoundClipSe(int id)
	{
		// D3 pads the id to three digits, so id 7 gives "se007".
		return "se" + id.ToString("D3");
	}
	public static string NameABSoundClipVoice(int chId)
	{
		// リソース/AB/sound/voice
		return "voice/" + chId.ToString("D2");
	}

	//ガチャデータ
	public static string NameABGacha()
	{
		return "ui/gacha/gacha_data";
	}

}
