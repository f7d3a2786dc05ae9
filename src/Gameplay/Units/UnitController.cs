/*
 * When the unit joins a crowd as a non-master, it is set to chase its master with prediction, and
 * this controller is disabled with its coroutines stopped.
 */
using UnityEngine;

namespace Gameplay.Units
{
    [RequireComponent(typeof(Unit))]
    public class UnitController : MonoBehaviour
    {
        protected CrowdController.Crowd UnitCrowdInitial { get; private set; }
        protected Unit Unit { get; private set; }


        protected virtual void Awake()
        {
            Unit = GetComponent<Unit>();
            Unit.OnCrowdChanged.AddListener(OnCrowdChanged);
        }

        private void OnCrowdChanged(CrowdController.Crowd crowd)
        {
            if (!Unit.IsMaster && crowd != null)
            {
                Unit.Pursuit(crowd.Master.transform, true);
                StopAllCoroutines();
                enabled = false;
            }
        }
    }
}
