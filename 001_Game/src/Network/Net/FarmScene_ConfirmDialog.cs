/*
 * Looks up a confirmation text and title by enum value and opens the inherited yes/no dialog with
 * them. Each enum's numeric value indexes the matching inspector list, so the list order must
 * follow the enum order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Farm
{
    public class ConfirmDialog : YesNoDialog
    {
        public enum Message
        {
            SKILL_UP,
            EVOLUTION,
        }
        public enum Title
        {
            SKILL_UP,
            EVOLUTION,
        }

        [SerializeField]
        List<string> titles = new List<string>();
        [SerializeField]
        [Multiline]
        List<string> messages = new List<string>();

        void Start()
        {
        }

        void Update()
        {
        }

        public void Open(Message message, Title title, System.Action<int> onClose = null)
        {
            Open(messages[(int)message], titles[(int)title], onClose);
        }
    }
}
