/*
 * Holds a clock seeded from a yyyyMMddHHmmss string and advanced each frame, read through Current;
 * GetDateTime parses other strings of the same format.
 */
using UnityEngine;
using System;

namespace EventMenu
{
    public class CurrentTime : MonoBehaviour
    {
        private DateTime currentTime;
        private bool isInit = false;
        private string format = "yyyyMMddHHmmss";
        public void Init(string currentTime)
        {
            this.currentTime = DateTime.ParseExact(currentTime, format, null);
            isInit = true;
        }

        void Update()
        {

            if (isInit == false)
            {
                return;
            }
            // Advances by Time.deltaTime, which is scaled game time, so the clock stops while the
            // time scale is zero; before Init it stays at the default DateTime.
            currentTime = currentTime.AddSeconds(Time.deltaTime);
        }

        public DateTime Current
        {
            get
            {
                return currentTime;
            }
        }

        public DateTime GetDateTime(string dateTime)
        {
            return DateTime.ParseExact(dateTime, format, null);
        }
    }
}
