/*
 * Spawns an emoji reaction indicator under this object whenever a swarm group requests an emoji,
 * then hides it and destroys it after a short delay. OnEnable subscribes to the live-mission start
 * and finish events and to the emoji request event, and OnDisable removes the same three handlers.
 * The sender is looked up among the connected players by actor ID, and an ID with no match shows
 * nothing. The mission handlers only set or clear isLiveMissionFinished.
 */
namespace JalraRia.UI
{
    using System.Collections;
    using LiveMission;
    using SwarmLogic;
    using UnityEngine;

    public class UIShowEmojis : MonoBehaviour
    {
        [SerializeField]
        private GameObject emojiReactionIndicatorPrefab;

        private bool isLiveMissionFinished;

        private void OnEnable()
        {
            LiveMissionController.OnLiveMissionFinished +=
                HandleOnLiveMissionFinished;
            LiveMissionController.OnLiveMissionStarted +=
                HandleOnLiveMissionStarted;
            SwarmGroupController.OnEmojiRequested += HandleOnEmojiRequested;

            // Every child indicator still present restarts the full countdown from zero, even if
            // part of its earlier wait had already passed.
            foreach (EmojiReactionSwarmIndicator indicator in
                GetComponentsInChildren<EmojiReactionSwarmIndicator>())
            {
                StartCoroutine(this.HideEmoji(indicator));
            }
        }


        private void OnDisable()
        {
            LiveMissionController.OnLiveMissionFinished -=
                HandleOnLiveMissionFinished;
            LiveMissionController.OnLiveMissionStarted -=
                HandleOnLiveMissionStarted;
            SwarmGroupController.OnEmojiRequested -= HandleOnEmojiRequested;
        }


        private void HandleOnLiveMissionFinished(
            string winnerName,
            int winnerID)
        {
            this.isLiveMissionFinished = true;
        }


        private void HandleOnLiveMissionStarted(LiveMissionData mission)
        {
            this.isLiveMissionFinished = false;
        }


        /// <summary>
        /// Builds at most one indicator, for the first connected player whose ID equals
        /// photonActorId.
        /// </summary>
        private void HandleOnEmojiRequested(
            int photonActorId,
            Vector3 pos,
            int emojiId,
            int swarmGroupID,
            string playerName,
            bool isPlayerGroup)
        {
            foreach (PhotonPlayer p in PhotonNetwork.playerList)
            {
                if (p.ID == photonActorId)
                {
                    // With int arguments Random.Range excludes the upper bound, so x falls in
                    // -250..249 and y in -100..99 in this object's local space.
                    Vector3 randomPosition = new Vector3(
                        Random.Range(-250, 250),
                        Random.Range(-100, 100),
                        0);

                    // Only the local player's own group gets the fixed spot 80 units below centre.
                    // Other players, and the local player outside their group, keep the random
                    // offset.
                    if (p.ID == PhotonNetwork.player.ID)
                    {
                        if (isPlayerGroup)
                        {
                            randomPosition = new Vector3(0, -80, 0);
                        }
                    }

                    GameObject emojiReaction = Instantiate(
                        this.emojiReactionIndicatorPrefab);

                    EmojiReactionSwarmIndicator emojiSwarm =
                        emojiReaction.GetComponent<EmojiReactionSwarmIndicator>();

                    // The indicator is parented first so that the local position, scale and
                    // rotation set below are taken relative to this object.
                    emojiSwarm.transform.SetParent(this.transform);
                    emojiSwarm.SetScreenPosition(randomPosition, true);
                    emojiSwarm.transform.localPosition = randomPosition;
                    emojiSwarm.transform.localScale = Vector3.one * 1.3f;
                    emojiSwarm.transform.localRotation = Quaternion.identity;
                    emojiSwarm.SetPlayerName(playerName);
                    emojiSwarm.SetPrestigeLevel(p);
                    emojiSwarm.SetEmoji(emojiId, true);

                    // Each indicator owns its own timer coroutine, and that coroutine stops if
                    // this component is disabled; OnEnable starts it again.
                    StartCoroutine(this.HideEmoji(emojiSwarm));

                    // Stops the search once the matching player is handled.
                    break;
                }
            }
        }


        /// <summary>
        /// Waits 2 seconds, calls Hide, waits 1 more second and then destroys the object, so an
        /// indicator lives about 3 seconds of scaled game time.
        /// </summary>
        private IEnumerator HideEmoji(
            EmojiReactionSwarmIndicator emojiReactionSwarmIndicator)
        {
            yield return new WaitForSeconds(2.0f);

            emojiReactionSwarmIndicator.Hide();

            yield return new WaitForSeconds(1.0f);

            Destroy(emojiReactionSwarmIndicator.gameObject);
        }
    }
}
