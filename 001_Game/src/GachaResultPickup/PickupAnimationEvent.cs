/*
 * Animation event receivers; each method plays one fixed sound-effect ID for its rarity.
 */
using UnityEngine;
using Game.Sound;

namespace GachaResultPickup
{
    public class PickupAnimationEvent : MonoBehaviour
    {
        public void OnRea5Sound()
        {
            SoundPlayer.PlaySe(30);
        }

        public void OnRea4Sound()
        {
            SoundPlayer.PlaySe(31);
        }

        public void OnRea3Sound()
        {
            SoundPlayer.PlaySe(32);
        }
    }
}
