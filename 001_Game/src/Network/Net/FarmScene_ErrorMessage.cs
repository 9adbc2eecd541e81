/*
 * Builds an error popup from a bit mask. Each set flag adds one line from the inspector messages
 * list in a fixed order, and a Title value picks the heading. The text, title and close callback
 * go to the inherited Open.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Farm
{
    public class ErrorMessage : MessageBox
    {
        public enum Title
        {
            LEVEL_UP,
            SKILL_UP,
            TRAINING,
            TRAINING_RETURN,
            EVOLUTION,
        }

        /// <summary>
        /// Index into messages. Its order must match the flag values below, from bit 0 for EXP to
        /// bit 6 for TRAINING.
        /// </summary>
        enum ErrorCode
        {
            EXP,
            LEVEL_MAX,
            EVOLUTION_ITEM,
            SOUL,
            COIN,
            DIAMOND,
            TRAINING,
        }

        [SerializeField]
        List<string> titles = new List<string>();
        [SerializeField]
        List<string> messages = new List<string>();
        public static int ERROR_EXP = 1;
        public static int ERROR_LEVEL_MAX = 2;
        public static int ERROR_EVOLUTION_ITEM = 4;
        public static int ERROR_SOUL = 8;
        public static int ERROR_COIN = 16;
        public static int ERROR_DIAMOND = 32;
        public static int ERROR_TRAINING = 64;

        void Start()
        {
        }

        void Update()
        {
        }

        public void Open(Title title, int messageFlag, System.Action<int> onClose = null)
        {
            string messageText = string.Empty;
            // Example: messageFlag 17 (EXP and COIN) yields messages[0], a newline, then
            // messages[4]. A flag of 0 yields an empty text.
            if ((messageFlag & ERROR_EXP) != 0)
            {
                messageText += messages[(int)ErrorCode.EXP] + "\n";
            }
            if ((messageFlag & ERROR_LEVEL_MAX) != 0)
            {
                messageText += messages[(int)ErrorCode.LEVEL_MAX] + "\n";
            }
            if ((messageFlag & ERROR_EVOLUTION_ITEM) != 0)
            {
                messageText += messages[(int)ErrorCode.EVOLUTION_ITEM] + "\n";
            }
            if ((messageFlag & ERROR_SOUL) != 0)
            {
                messageText += messages[(int)ErrorCode.SOUL] + "\n";
            }
            if ((messageFlag & ERROR_COIN) != 0)
            {
                messageText += messages[(int)ErrorCode.COIN] + "\n";
            }
            if ((messageFlag & ERROR_DIAMOND) != 0)
            {
                messageText += messages[(int)ErrorCode.DIAMOND] + "\n";
            }
            if ((messageFlag & ERROR_TRAINING) != 0)
            {
                messageText += messages[(int)ErrorCode.TRAINING] + "\n";
            }
            // Drops the newline left after the last line. TrimEnd also removes any newlines that
            // message itself ended with.
            messageText = messageText.TrimEnd('\n');
            // Title indexes titles by enum value in the same way.
            Open(messageText, titles[(int)title], onClose);
        }
    }
}
