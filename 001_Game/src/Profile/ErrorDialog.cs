/*
 * Opens a message box that shows one of several prepared contents, chosen by Type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Profile
{
    public class ErrorDialog : MessageBox
    {
        [SerializeField]
        private List<GameObject> contents = null;

        public enum Type
        {
            ERROR1,
            ERROR2,
            ERROR3,
            COPY,
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Open(Type type)
        {
            Init();

            // Only the entry whose index equals the enum value stays active, so contents must be
            // ordered ERROR1, ERROR2, ERROR3, COPY; e.g. COPY shows contents[3].
            for (int i = 0; i < contents.Count; ++i)
            {
                contents[i].SetActive(i == (int)type);
            }
        }
    }
}
