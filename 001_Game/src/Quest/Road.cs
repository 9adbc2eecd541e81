/*
 * Holds an ordered array of scene transforms and exposes that same array through a getter.
 */
using UnityEngine;

namespace Quest
{
    public class Road : MonoBehaviour
    {
        [SerializeField]
        private Transform[] points;

        public Transform[] Points
        {
            get
            {
                return points;
            }
        }
    }
}
