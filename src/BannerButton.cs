/*
 * Shows one loaded file as a clickable UI banner with its name, its image and, until that file's
 * install reward is received, a list of install rewards. Init stores the file that the image
 * loader and the click handler read later. OnDisable clears the texture and the list, so a reused
 * banner starts empty.
 */
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BannerButton : MonoBehaviour, IPointerClickHandler
{
        protected LoadedFile myFile;
        [SerializeField] protected Text text;
        [SerializeField] protected RawImage img;
        //------------------
        [Sirenix.OdinInspector.InfoBox("Требует ItemPrefab элементы", Sirenix.OdinInspector.InfoMessageType.Info)]
        [SerializeField] protected GUIList rewardsList;
        /// <summary>
        /// Zero or below lists every install reward. A positive value caps the count: 3 with five
        /// rewards shows items 0 to 2.
        /// </summary>
        [SerializeField] protected int maxRewardsListed = -1;

        public void Init(LoadedFile _file)
        {
                myFile = _file;
                ImageLoad();
                if (text != null)
                        text.text = myFile.GetValue(FileParam.NAME);
                if (rewardsList != null)
                {
                        rewardsList.Clear();
                        // Reward status is looked up by the file's bundle value. Once the reward
                        // is received, the list is hidden rather than filled.
                        if (!BannerRouter.IsRewardRecieved(myFile.GetValue(FileParam.BUNDLE)))
                        {
                                rewardsList.gameObject.SetActive(true);
                                for (int i = 0; i < BannerRouter.Instance.InstallRewards.Length && (maxRewardsListed <= 0 || i < maxRewardsListed); i++)
                                        rewardsList.GetItem<ItemPrefab>(i).Init(BannerRouter.Instance.InstallRewards[i]);
                        }
                        else
                                rewardsList.gameObject.SetActive(false);
                }
        }

        protected virtual void OnDisable()
        {
                if (img != null)
                        img.texture = null;
                if (rewardsList != null)
                        rewardsList.Clear();
        }

        void ImageLoad()
        {
                if (myFile == null || img == null)
                        return;
                // A texture that is already loaded is assigned at once. Otherwise a coroutine
                // waits for the async load.
                if (myFile.IsTextureLoaded)
                        img.texture = myFile.Texture;
                else
                        StartCoroutine(ImageLoadRoutine());
        }
        IEnumerator ImageLoadRoutine()
        {
                // The image stays hidden while the task is polled once per frame, so no empty or
                // previous texture shows meanwhile.
                img.enabled = false;
                var loading = myFile.GetTextureAsync();
                while (!loading.IsCompleted)
                        yield return null;
                img.texture = loading.Result;
                img.enabled = true;
                yield return null;
        }
        public virtual void OnPointerClick(PointerEventData _eventData)
        {
                // The stored file is passed on as is, so a click before Init sends null.
                BannerRouter.ClickBanner(myFile);
        }
}
