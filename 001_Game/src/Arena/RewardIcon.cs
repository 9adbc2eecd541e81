/*
 * Defines a component whose OnRewardOpen method has an empty body.
 */
namespace Arena
{
    using Game.Sound;
    using UnityEngine;

    public class RewardIcon : MonoBehaviour
    {
        public void OnRewardOpen()
        {
        }
    }
}
