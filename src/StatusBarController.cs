/*
 * Keeps status bar labels and progress bars in step with the user object on GameManager. Enabling
 * the object fills every field once and sets isShowing, after which Update rewrites level,
 * experience and the three currency labels each frame. Action points are not polled: UpdateAP
 * draws them and, while below maximum, starts TimeLabelTick, which counts down each second, adds
 * points that came due and hands back to UpdateAP.
 */
using UnityEngine;
using System.Collections;

//**************
//Status Bar //
//**************

    public class StatusBarController : MonoBehaviour
    {

        public UILabel NameLabel;
        public UILabel LevelLabel;
        public UILabel GemLabel;
        public UILabel ZenyLabel;
        public UILabel StardustLabel;
        public UILabel ApLabel;
        public UILabel TimeLabel;
        public UIProgressBar XpProgressBar;
        public UIProgressBar ApProgressBar;
        

        /// <summary>
        /// Set by OnEnable and cleared by OnDisable; Update refreshes only while it is true.
        /// </summary>
        [HideInInspector]
        public bool isShowing=false;


        public IEnumerator UpdateName()
        {

            // Polls once per frame; a null ByID is taken as job data not yet loaded, and the name
            // is written only after it appears.
            while (GameManager.instance.JobData.ByID == null)
            {
                yield return null;
            }

            NameLabel.text = GameManager.instance.UserObj.Name;

        }

        public void UpdateAP()
        {
            // Unity will not start a coroutine on an inactive object, so nothing is drawn or
            // started until the bar is active in the hierarchy.
            if (gameObject.activeInHierarchy && gameObject.activeSelf)
            {
                GameManager.instance.UserObj.Ap.Set(ApProgressBar);
                // The n0 format groups thousands by the current culture; swapping the Arabic
                // thousands separator for a comma makes 12345 show as 12,345 under such cultures
                // too.
                ApLabel.text = GameManager.instance.UserObj.Ap.Current.ToString("n0").Replace("٬", ",") + "/" + GameManager.instance.UserObj.Ap.Max.ToString("n0").Replace("٬", ",");

                if (GameManager.instance.UserObj.Ap.Current < GameManager.instance.UserObj.Ap.Max)
                {
                    StartCoroutine(TimeLabelTick());
                }
                else
                {
                    // Stops every coroutine on this behaviour, including any running
                    // TimeLabelTick; UpdateName is not affected because it runs on GameManager.
                    StopAllCoroutines();
                    TimeLabel.text = string.Empty;
                }
            }
        }

        public void UpdateEXP()
        {
            GameManager.instance.UserObj.SetExpBar(XpProgressBar);
        }

        public void UpdateStardust()
        {
            StardustLabel.text = GameManager.instance.UserObj.Money.Karma.ToString("n0").Replace("٬", ",");
        }

        public void UpdateZeny()
        {
            ZenyLabel.text = GameManager.instance.UserObj.Money.Zeny.ToString("n0").Replace("٬", ",");
        }

        public void UpdateGem()
        {
            GemLabel.text = GameManager.instance.UserObj.Money.Gem.ToString("n0").Replace("٬", ",");
        }

        public void UpdateLevel()
        {
            LevelLabel.text = Localization.Get("lv")+ GameManager.instance.UserObj.Level.ToString("n0").Replace("٬", ",");
        }

        void Start()
        {

            Show();

        }
       
        /// <summary>
        /// Action points are left out here; they change only through OnEnable and TimeLabelTick.
        /// </summary>
        private void Update()
        {
            if (isShowing)
            {
                UpdateLevel();
                UpdateEXP();
                UpdateGem();
                UpdateZeny();
                UpdateStardust();
            }
        }

        IEnumerator TimeLabelTick()
        {
            bool isUpdate = false;

            while (true)
            {
                // The next refill is the last refill plus the interval, so the label shows the
                // time still remaining and reads down toward zero.
                double nextRefillTime = GameManager.instance.UserObj.Ap.LastRefillTime + GameManager.instance.GameData.Refill.Ap;
                double Timestamp = Utils.Timestamp();

                string newTime = Utils.timeToString(nextRefillTime - Timestamp);
                // The expiry check sits inside this test, so it runs only when the shown text
                // changes, at most once a second.
                if (newTime != TimeLabel.text)
                {
                    TimeLabel.text = newTime;
                    if (nextRefillTime <= Timestamp)
                    {
                        // Adds one point for each whole interval passed, up to max, keeping the
                        // partial interval; at max the refill clock resets to now. The tick ends
                        // and UpdateAP decides whether to start another countdown.
                        do
                        {
                            // Example: interval 300, last refill 1000, now 1650 gives two passes,
                            // to 1300 and 1600, adding two points; 1900 is past now, so the
                            // remaining 50 seconds carry into the next countdown.
                            GameManager.instance.UserObj.Ap.LastRefillTime += GameManager.instance.GameData.Refill.Ap;
                            GameManager.instance.UserObj.Ap.Current++;
                        }
                        while (GameManager.instance.UserObj.Ap.Current < GameManager.instance.UserObj.Ap.Max
                               && GameManager.instance.UserObj.Ap.LastRefillTime + GameManager.instance.GameData.Refill.Ap <= Timestamp);
                        if (GameManager.instance.UserObj.Ap.Current >= GameManager.instance.UserObj.Ap.Max)
                        {
                            GameManager.instance.UserObj.Ap.LastRefillTime = Timestamp;
                        }
                        isUpdate = true;
                        break;
                    }
                }
                yield return new WaitForSeconds(1.0f);
            }

            if (isUpdate)
            {
                // UpdateAP redraws the bar and starts a fresh countdown if points are still below
                // maximum, otherwise it clears the label.
                UpdateAP();
            }
            yield break;
        }

        public void Show()
        {
            this.gameObject.SetActive(true);          
        }
        void OnEnable()
        {
            // Started on GameManager so the wait keeps running even if this object is disabled
            // before the data arrives.
            GameManager.instance.StartCoroutine(UpdateName());
            UpdateLevel();
            UpdateEXP();
            UpdateGem();
            UpdateZeny();
            UpdateAP();
            UpdateStardust();
            isShowing = true;
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
        void OnDisable()
        {
            isShowing = false;
        }
    }
