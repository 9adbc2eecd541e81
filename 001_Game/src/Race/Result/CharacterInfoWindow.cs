/*
 * Fills one character's row on the race result screen and passes experience animation on to its
 * gauge. SetInfo must run first: it shows the name and leader icon, initializes expGauge with the
 * level, experience and evolution values, and shows the training timer only when isTraining is
 * true. CallGainExpGauge and CallSkip then hand the gained amount to that same gauge. The first is
 * a coroutine for the caller to yield on, and the second returns the gauge's own result.
 */
using Base.Util;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Race.Result
{
    public class CharacterInfoWindow : MonoBehaviour
    {
        [SerializeField] private Text CharaName;
        [SerializeField] private Image leaderIcon;


        [SerializeField] private CharacterExpGauge expGauge;

        [SerializeField] private Farm.TrainingTimer trainingTimer;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void SetInfo(string name, int rarity, bool isLeader, int level, int maxLevel, int exp, int maxExp, int totalExp, int totalMaxExp, bool isTraining, bool isEvolutioin, bool evolvable, DateTime endtime)
        {
            CharaName.text = name;
            leaderIcon.enabled = isLeader;
            expGauge.Init(level, maxLevel, exp, maxExp, totalExp, totalMaxExp, rarity, isTraining, isEvolutioin, evolvable);
            trainingTimer.gameObject.SetActive(isTraining);

            if (isTraining)
            {
                trainingTimer.Setup(endtime);
            }
        }

        public IEnumerator CallGainExpGauge(int gainExp)
        {
            yield return expGauge.GainExp(gainExp);
        }

        public bool CallSkip(int gainExp, bool playSe)
        {
            return expGauge.Skip(gainExp, playSe);
        }
    }
}
