/*
 * Backs the main menu screen. Its button actions forward to MainUIController to open screens or
 * start a battle, and its level dropdown sets NetworkController's play scene. On enable it fills
 * the dropdown from the PlayScene enum, skipping SwarmPrototype_scene, shows the hero icon as
 * locked or unlocked, and fills both selected skill card slots. The slots are refreshed again
 * whenever the skill card selection changes or a save game loads. Each refresh reads the current
 * selection from SkillCardController and ignores the event's arguments.
 */
using System;
using System.Collections.Generic;
using JalraRia.ActiveSkills;
using JalraRia.Hero;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI {
	public class UIMainScreen : MonoBehaviour {

        [SerializeField]
        private Dropdown levelDropDown;
        [SerializeField]
        private UISelectedSkillCard selectedSkill1;
        [SerializeField]
        private UISelectedSkillCard selectedSkill2;

        [SerializeField]
        private Image heroIconBackgroundImage;

        [SerializeField]
        private Sprite heroIconSprite;
        [SerializeField]
        private Sprite heroIconLockSprite;

        [SerializeField]
        private GameObject heroLockedText;

        public void ActionOpenSettings() {
            MainUIController.Instance.OpenScreen(GameScreen.Options);
        }

        public void ActionOpenLeague() {
            MainUIController.Instance.OpenLeague();
        }

        public void ActionOpenClan() {
            MainUIController.Instance.OpenScreen(GameScreen.Clan);
        }

        public void ActionOpenStats() {
            MainUIController.Instance.OpenScreen(GameScreen.Stats);
        }

        public void ActionOpenShop() {
            MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Currency);
        }

        public void ActionOpenSkills() {
            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.SkillCardMenu);
        }

        public void ActionOpenHeroes() {
            MainUIController.Instance.OpenScreen(GameScreen.Upgrades, GameScreen.Hero);
        }

        public void ActionPlay() {
            MainUIController.Instance.CheckAndStartBattle();
        }

        public void OnLevelValueChanged() {
            // Parsed from the selected option's text, because the dropdown index does not match
            // the enum order once SwarmPrototype_scene is left out of the options.
            NetworkController.Instance.CurrentPlayScene = (NetworkController.PlayScene)Enum.Parse(typeof(NetworkController.PlayScene), levelDropDown.options[levelDropDown.value].text);
        }

        private void OnEnable() {
            SkillCardController.OnSkillCardSelectionStateChanged += HandleOnSkillCardSelectionStateChanged;
            SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;

            // Options are rebuilt on every enable, in enum order, from each scene's name. This is
            // why OnLevelValueChanged can parse the selected text back into a PlayScene.
            levelDropDown.ClearOptions();
            var scenes = (NetworkController.PlayScene[])Enum.GetValues(typeof(NetworkController.PlayScene));
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            foreach (var scene in scenes) {
                if(scene == NetworkController.PlayScene.SwarmPrototype_scene) {
                    continue;
                }
                options.Add(new Dropdown.OptionData(){ text = scene.ToString() });
            }
            levelDropDown.options = options;

            // Without unlocked hero logic, the lock sprite is shown and the locked text is made
            // visible.
            if(HeroSkillController.Instance.IsHeroLogicUnlocked()) {
                heroIconBackgroundImage.sprite = heroIconSprite;
            } else {
                heroIconBackgroundImage.sprite = heroIconLockSprite;
            }
            heroLockedText.SetActive(!HeroSkillController.Instance.IsHeroLogicUnlocked());

            // The handler ignores its arguments, so null and false here only trigger a refresh of
            // the two slots.
            HandleOnSkillCardSelectionStateChanged(null, false);
        }

        private void OnDisable() {
            SkillCardController.OnSkillCardSelectionStateChanged -= HandleOnSkillCardSelectionStateChanged;
            SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        }

        private void HandleOnSaveGameLoaded() {
            HandleOnSkillCardSelectionStateChanged(null, false); 
        }

        private void HandleOnSkillCardSelectionStateChanged(ActiveSkillData skillData, bool isAddedToSelectedSkillCards) {
            InitSelectedSkillCards(SkillCardController.Instance.GetCurrentSelectedSkillCards(), true);
        }

        /// <summary>
        /// Only the first two selected cards are shown, and any further entries are ignored. An
        /// empty slot receives a new default ActiveSkillData, for example slot 2 when exactly one
        /// card is selected.
        /// </summary>
        private void InitSelectedSkillCards(List<ActiveSkillData> currentSelectedSkillCards, bool isInit) {

            if (currentSelectedSkillCards.Count == 0) {
                InitSelectedSkillCard(selectedSkill1, new ActiveSkillData(), isInit);
                InitSelectedSkillCard(selectedSkill2, new ActiveSkillData(), isInit);
            } else if (currentSelectedSkillCards.Count == 1) {
                InitSelectedSkillCard(selectedSkill1, currentSelectedSkillCards[0], isInit);
                InitSelectedSkillCard(selectedSkill2, new ActiveSkillData(), isInit);
            } else {
                InitSelectedSkillCard(selectedSkill1, currentSelectedSkillCards[0], isInit);
                InitSelectedSkillCard(selectedSkill2, currentSelectedSkillCards[1], isInit);
            }
        }

        /// <summary>
        /// Takes the base UISkillCard, so either selected-card slot can be passed in.
        /// </summary>
        private void InitSelectedSkillCard(UISkillCard skillCard, ActiveSkillData skillData, bool isInit) {
            skillCard.InitSkillCard(skillData, isInit);
        }
    }
}
