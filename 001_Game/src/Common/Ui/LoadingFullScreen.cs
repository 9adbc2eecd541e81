/*
 * Exposes one static switch, SetActive, that shows or hides the intermission object of the first
 * LoadingFullScreen to wake; later instances leave the static unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Base.Ui;

namespace Common.Ui
{
    public class LoadingFullScreen : MonoBehaviour {
        [SerializeField] private GameObject shortIntermission;
        static LoadingFullScreen instance = null;

        void Awake()
        {
            if (instance != null)
            {
                return;
            }
            instance = this;
        }

        void Start()
        {
        }

        void Update()
        {

        }

        public static void SetActive(bool b) { 
            instance.shortIntermission.SetActive(b);
        }
    }
}
