namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// Base of an army's active skill, a component beside its SwarmGroupController (whose
    /// photonView carries the skill's RPCs). It holds the skill's data and state: usable, cooling
    /// down (for coolDown seconds, then usable again) or not usable. Changes of the local player's
    /// skills are raised through OnSkillStateChanged for the skill buttons.
    /// </summary>
    public class ActiveSkill : Photon.MonoBehaviour
    {
        public delegate void OnSkillStateChangedHandler(ActiveSkillType activeSkillType, ActiveSkillState activeSkillState, float activeSkillCoolDown);

        public static event OnSkillStateChangedHandler OnSkillStateChanged;

        protected SwarmGroupController SwarmGroupController;

        protected ActiveSkillData ActiveSkillData;

        protected ActiveSkillState skillState = ActiveSkillState.NotUsable;

        /// <summary>
        /// Seconds of the next cool down; set from the data, a skill may change it before
        /// StartCoolDown.
        /// </summary>
        protected float coolDown;

        protected ActiveSkillState SkillState
        {
            get { return skillState; }
            set
            {
                skillState = value;
                if (value != ActiveSkillState.CoolDown)
                {
                    CancelInvoke("EndCoolDown");
                }
                RaiseSkillStateChanged();
            }
        }

        protected virtual void Awake()
        {
            SwarmGroupController = GetComponent<SwarmGroupController>();
        }

        protected virtual void OnEnable()
        {
            if (ActiveSkillData != null)
            {
                RaiseSkillStateChanged();
            }
        }

        /// <summary>
        /// A skill put aside (disabled) keeps cooling down: the invoke of EndCoolDown runs on.
        /// </summary>
        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// Takes the skill's data; the skill is usable while it has health left.
        /// </summary>
        public virtual void InitSkillData(ActiveSkillData skillData)
        {
            if (SwarmGroupController == null)
            {
                SwarmGroupController = GetComponent<SwarmGroupController>();
            }

            ActiveSkillData = skillData;
            coolDown = skillData != null ? skillData.CoolDown : 0f;
            SkillState = skillData != null && (skillData.Amount > 0 || skillData.Health > 0) ? ActiveSkillState.CanUse : ActiveSkillState.NotUsable;
        }

        public ActiveSkillData GetActiveSkillData()
        {
            return ActiveSkillData;
        }

        public ActiveSkillState GetActiveSkillState()
        {
            return skillState;
        }

        /// <summary>
        /// Usable: data set, not cooling down, and the army still alive.
        /// </summary>
        public virtual bool CanUseSkill()
        {
            return ActiveSkillData != null
                && skillState == ActiveSkillState.CanUse
                && SwarmGroupController != null
                && SwarmGroupController.GetSwarms() != null
                && SwarmGroupController.GetSwarms().Count > 0;
        }

        /// <summary>
        /// The check every skill's use starts with; the skills do their work on top.
        /// </summary>
        public virtual bool UseSkill(object param = null)
        {
            return CanUseSkill();
        }

        /// <summary>
        /// Cools down for coolDown seconds, then the skill is usable again; a used-up skill stays
        /// not usable.
        /// </summary>
        public virtual void StartCoolDown()
        {
            if (skillState == ActiveSkillState.NotUsable && ActiveSkillData != null && ActiveSkillData.Amount <= 0)
            {
                return;
            }

            CancelInvoke("EndCoolDown");
            if (coolDown <= 0f)
            {
                SkillState = ActiveSkillState.CanUse;
                return;
            }

            SkillState = ActiveSkillState.CoolDown;
            Invoke("EndCoolDown", coolDown);
        }

        private void EndCoolDown()
        {
            if (skillState == ActiveSkillState.CoolDown)
            {
                SkillState = ActiveSkillState.CanUse;
            }
        }

        /// <summary>
        /// One use worn off the skill: through the skill cards for the local player's army, on
        /// the data itself for others. A skill whose last instance is used up is no longer usable.
        /// </summary>
        protected void ReduceSkillHealth()
        {
            if (ActiveSkillData == null)
            {
                return;
            }

            bool amountDecreased;
            if (IsLocalPlayerSkill() && SkillCardController.Instance != null)
            {
                int amountBefore = ActiveSkillData.Amount;
                SkillCardController.Instance.ReduceSkillHealth(ActiveSkillData.ID);
                amountDecreased = ActiveSkillData.Amount < amountBefore;
            }
            else
            {
                amountDecreased = ActiveSkillData.ReduceSkillHealth();
            }

            if (amountDecreased && ActiveSkillData.Amount <= 0)
            {
                SkillState = ActiveSkillState.NotUsable;
            }
        }

        private bool IsLocalPlayerSkill()
        {
            return SwarmGroupController != null && SwarmGroupController.IsPlayerGroup() && SwarmGroupController.IsMine();
        }

        private void RaiseSkillStateChanged()
        {
            if (OnSkillStateChanged != null && ActiveSkillData != null && IsLocalPlayerSkill())
            {
                OnSkillStateChanged(ActiveSkillData.SkillType, skillState, coolDown);
            }
        }
    }
}
