/*
 * Static front end for playing sounds: int ids index the SoundConstants name arrays,
 * AssetData.GetSound turns names into clips, and SoundManager plays them, through its instance
 * when fading. An empty name does nothing.
 */
using UnityEngine;

namespace Game.Sound
{
	public class SoundPlayer
	{
		public SoundPlayer()
		{
		}

		public static void PlayBgm(int id)
		{
			PlayBgm(SoundConstants.BGM_NAMES[id]);
		}

		public static void PlayBgm(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			SoundManager.PlayBgm(Game.Core.Data.AssetData.GetSound(name));
		}

		public static AudioSource PlaySe(int id, bool isLoop = false)
		{
			return PlaySe(SoundConstants.SE_NAMES[id], isLoop);
		}

		public static AudioSource PlaySe(string name, bool isLoop = false)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			// Sound effects return null instead of playing until the sound bundle is loaded, so
			// callers that keep the AudioSource must allow for null.
			if (!Game.Core.Data.AssetData.IsLoadedSoundBundle())
			{
				return null;
			}

			return SoundManager.PlaySe(Game.Core.Data.AssetData.GetSound(name), isLoop);
		}
			
		public static void playBgmFadeIn(int id, float startWait = 2f, float duration = 2f)
		{
			string name = SoundConstants.BGM_NAMES [id];
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			var manager = SoundManager.GetInstance ();
			manager.playBgmFadeIn (Game.Core.Data.AssetData.GetSound (name), startWait, duration);
		}

		public static void playBgmFadOut(float duration  = 1f)
		{
			var manager = SoundManager.GetInstance ();
			if (manager == null) {
				return;
			}

			manager.PlayBgmFadeOut (duration);
		}
	}
}
