/*
 * Keeps one swarm group's energy as an integer held within 0..EnergyMax and charges or credits it
 * for splits, arrow shots, formations, fights and hero skills. Every change goes through the
 * CurrentEnergy setter, which mirrors the value onto the group controller and toggles a no-energy
 * state that blocks most actions. LoseEnergy and AddEnergy raise static events for the locally
 * owned player group before the change is applied.
 */
using UnityEngine;

public class SwarmEnergy
{
    // Cached
    int _energyMax;
    SwarmGroupController _currentSwarmGroupController;
    
    // Multipliers
    float _energyRegenerationFactor = 1f;
    float _energyReduceFactor = 1f;

    public bool IsInNoEnergyState;

    int _currentEnergy = Balancing.Instance.DefaultStartEnergy;

    public delegate void OnNoEnergyStateHandler(bool isNoEnergy, int groupID, bool isMine, bool isPlayerGroup);
    public delegate void OnEnergyGainHandler(int amount, int groupID);
    public delegate void OnEnergyLoseHandler(int amount, bool fight, int groupID);
    public static event OnNoEnergyStateHandler OnIsNoEnergyState;
    public static event OnEnergyGainHandler OnEnergyGain;
    public static event OnEnergyLoseHandler OnEnergyLose;

    public SwarmEnergy(SwarmGroupController swarmGroupController, int energyMax, float energyRegen, float energyReduce)
    {        
        _currentSwarmGroupController = swarmGroupController;
        // EnergyMax must be set first because the CurrentEnergy setter clamps against it; with the
        // max still 0 the start energy would clamp to 0.
        EnergyMax = energyMax;
        CurrentEnergy = energyMax;
        EnergyRegenerationFactor = energyRegen;
        EnergyReduceFactor = energyReduce;
    }

    public int CurrentEnergy
    {
        get { return Mathf.Clamp(_currentEnergy, 0, EnergyMax); }
        set 
        {
            _currentEnergy = Mathf.Clamp(value, 0, EnergyMax);

            _currentSwarmGroupController.TargetSwarmEnergy = _currentEnergy;
            _currentSwarmGroupController.UpdateGroupEnergy(_currentEnergy);

            // The state is entered below 10, and the event fires on every such assignment, not
            // only the first.
            if (_currentEnergy < 10)
            {
                IsInNoEnergyState = true;
                _currentSwarmGroupController.SetInNoEnergyState(IsInNoEnergyState);
                // The third argument is true when the group id equals the local Photon player's
                // id.
                if (OnIsNoEnergyState != null)
                    OnIsNoEnergyState(true, _currentSwarmGroupController.GetGroupId(), _currentSwarmGroupController.GetGroupId() == PhotonNetwork.player.ID, _currentSwarmGroupController.IsPlayerGroup());
            }

            // Leaving uses a separate balancing threshold: with a threshold of 30, energy rising
            // from 5 to 20 stays in the state and only 30 or more clears it.
            if (_currentEnergy >= Balancing.Instance.EnergyNeededToLeaveNoEnergyState && IsInNoEnergyState)
            {
                IsInNoEnergyState = false;
                _currentSwarmGroupController.SetInNoEnergyState(IsInNoEnergyState);
                if (OnIsNoEnergyState != null)
                    OnIsNoEnergyState(false, _currentSwarmGroupController.GetGroupId(), _currentSwarmGroupController.GetGroupId() == PhotonNetwork.player.ID, _currentSwarmGroupController.IsPlayerGroup());
            }
        }
    }

    public bool IsEnergyAboveGivenPercentage(float percentage)
    {
        // Inclusive, with percentage as a fraction: a max of 200 and 0.25 returns true at 50
        // energy.
        return _currentEnergy >= _energyMax * percentage ? true : false;
    }


    public int EnergyMax
    {
        get { return _energyMax; }
        set { _energyMax = value; }
    }

    public float EnergyRegenerationFactor
    {
        get { return _energyRegenerationFactor; }
        set { _energyRegenerationFactor = value; }
    }

    public float EnergyReduceFactor
    {
        get { return _energyReduceFactor; }
        set { _energyReduceFactor = value; }
    }

    /// <returns>Is energy available?</returns>
    public bool UseSplit()
    {
        if (IsInNoEnergyState)
        {
            return false;
        }

        // The check uses the unrounded scaled cost while the charge rounds it, so energy 12 fails
        // against a cost of 12.4 although only 12 would be charged.
        if (CurrentEnergy < Balancing.Instance.EnergyCostSplit * _energyReduceFactor)
        {
            return false;
        }

		LoseEnergy(Mathf.RoundToInt(Balancing.Instance.EnergyCostSplit * _energyReduceFactor));

        return true;
    }

    /// <returns>Is energy available?</returns>
    public bool UseShootArrows()
    {
        if (IsInNoEnergyState)
        {
            return false;
        }

        if (CurrentEnergy < Balancing.Instance.EnergyCostArrowShot * _energyReduceFactor)
        {
            return false;
        }

		LoseEnergy(Mathf.RoundToInt( Balancing.Instance.EnergyCostArrowShot * _energyReduceFactor));

        return true;
    }

    public bool UseSpecialFormation(SwarmFormation formation)
    {
        // energyCost holds a restore amount here, scaled by the regeneration factor; formations
        // other than Circle leave it 0.
        int energyCost = 0;
        switch (formation)
        {
            case SwarmFormation.Circle:
                energyCost = Balancing.Instance.EnergyRestoreInCircleFormation;
                break;
        }

        //factor in the upgrades
        energyCost = Mathf.RoundToInt(energyCost * EnergyRegenerationFactor);

        // CurrentEnergy is never below 0, so a non-negative restore amount never fails this check.
        if (CurrentEnergy < -energyCost)
        {
            return false;
        }
        else
        {
            // During the MoveCircleThroughWater tutorial step nothing is added, yet true is still
            // returned.
            if( TutorialController.Instance.CurrentTutorialStep != TutorialController.Step.MoveCircleThroughWater )
                AddEnergy(energyCost);
        }

        return true;
    }

    public bool UseChangeFormation(SwarmFormation formation)
    {
        if (IsInNoEnergyState)
        {
            return false;
        }      

        int energyCost = 0;
        switch (formation)
        {
            case SwarmFormation.Circle:
                energyCost = Balancing.Instance.EnergyCostFormationChangeCircle;
                break;
        }

        // Checked against the unscaled cost but charged the scaled one: a cost of 20 with factor
        // 0.5 needs 20 energy and removes 10.
        if (CurrentEnergy < energyCost)
        {
            return false;
        }

		LoseEnergy(Mathf.RoundToInt(energyCost * _energyReduceFactor));

		return true;
    }

    public void UseFight()
    {
        if (IsInNoEnergyState)
        {
            return;
        }

    	LoseEnergy(Mathf.RoundToInt(Balancing.Instance.EnergyCostPerSecondInFight * _energyReduceFactor), true);

        if (CurrentEnergy < 0)
        {
            CurrentEnergy = 0;
        }
    }

    public void RestoreEnergyInNoEnergyState()
    {
        // Adds only while the state is active; once the leave threshold is reached the setter
        // clears it and later calls do nothing.
        if (IsInNoEnergyState)
        {
            CurrentEnergy += Balancing.Instance.EnergyRestoreInNoEnergyMode;
        }
    }

    public void UserHeroAbility(HeroSkill skill)
    {
        // The cost is cast to int before scaling, and no state or affordability check is made; the
        // setter's clamp stops energy at 0.
        LoseEnergy(Mathf.RoundToInt((int)skill.CastEnergyCost * _energyReduceFactor));
    }

    /// <summary>
    /// Unified function for losing enery
    /// </summary>
    /// <param name="amount">how much energy should be lost</param>
    /// <param name="fight">is it caused by a fight? default: false</param>
    public void LoseEnergy(int amount, bool fight = false)
    {
        // Reports the requested amount before clamping, so losing 30 at 20 energy reports 30
        // though only 20 is removed.
        if (OnEnergyLose != null && _currentSwarmGroupController.IsPlayerGroup() && _currentSwarmGroupController.IsOwner())
            OnEnergyLose(amount, fight, _currentSwarmGroupController.GetGroupId());
        CurrentEnergy -= amount;
    }

    /// <summary>
    /// Unified function for adding enery
    /// </summary>
    /// <param name="amount">how much energy should be added</param>
    /// <param name="fromRunestone">if energy should be displayed as gain because of runestone, default: false</param>
    public void AddEnergy(int amount, bool fromRunestone = false)
    {
        // Gain is announced only for runestone energy on the locally owned player group.
        if (fromRunestone && _currentSwarmGroupController.IsPlayerGroup() && _currentSwarmGroupController.IsOwner())
            if (OnEnergyGain != null)
                OnEnergyGain(amount, _currentSwarmGroupController.GetGroupId());
        CurrentEnergy += amount;
    }
}
