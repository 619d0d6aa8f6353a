using UnityEngine;
using WeaponSystem.GunSystem;

namespace Player.CharacterController
{
    /// <summary>
    /// Tuning data for one fighter: the simulation speed, its gun and its weapon animations.
    /// </summary>
    [CreateAssetMenu(fileName = "New fighter", menuName = "ScriptableObjects/Fighter")]
    public class FighterStats : ScriptableObject
    {
        public float SimulationSpeed { get { return _simulationSpeed; } }
        public Gun GunStats { get { return _gunStats; } }
        public RuntimeAnimatorController AnimController { get { return _animController; } }

        [SerializeField, Range(0.1f, 2f)] private float _simulationSpeed = 1f;
        [SerializeField] private Gun _gunStats;
        [SerializeField] private RuntimeAnimatorController _animController;
    }
}
