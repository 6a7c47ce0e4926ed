// Part of the plain stand-in for the Unity engine (not Unity's code): an animator with no clips or
// skinning. The host gives the bones and the states with their lengths; bones are never moved.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips,
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }

    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Component
    {
        /// <summary>Given by the host: the avatar's bones.</summary>
        public Dictionary<HumanBodyBones, Transform> bones = new Dictionary<HumanBodyBones, Transform>();

        /// <summary>Given by the host: each state's name and its length in seconds.</summary>
        public Dictionary<string, float> states = new Dictionary<string, float>();

        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly Dictionary<AvatarIKGoal, Vector3> goals = new Dictionary<AvatarIKGoal, Vector3>();
        private float normalizedTime;

        /// <summary>The state playing, null before the first Play.</summary>
        public string currentState { get; private set; }

        /// <summary>The body (hips) position of the IK pass.</summary>
        public Vector3 bodyPosition { get; set; }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (!states.ContainsKey(stateName))
            {
                Debug.LogWarning("Animator has no state " + stateName);
                return;
            }
            currentState = stateName;
            this.normalizedTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = normalizedTime };

        /// <summary>Moves the parameter toward value, closing deltaTime / dampTime of the gap.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) =>
            parameters[name] = Mathf.Lerp(GetFloat(name), value, dampTime > 0 ? deltaTime / dampTime : 1);

        public float GetFloat(string name) => parameters.TryGetValue(name, out var value) ? value : 0;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => bones.TryGetValue(humanBoneId, out var bone) ? bone : null;

        public Vector3 GetIKPosition(AvatarIKGoal goal) => goals.TryGetValue(goal, out var position) ? position : Vector3.zero;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => goals[goal] = goalPosition;

        // With no skinning, weights and goal rotations move nothing here.
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }

        internal void Advance()
        {
            if (currentState != null)
            {
                normalizedTime += Time.deltaTime / states[currentState];
            }
        }

        /// <summary>The goals and body position start each IK pass from the bones.</summary>
        internal void StartIKPass()
        {
            foreach (AvatarIKGoal goal in Enum.GetValues(typeof(AvatarIKGoal)))
            {
                var bone = GetBoneTransform((HumanBodyBones)Enum.Parse(typeof(HumanBodyBones), goal.ToString()));
                goals[goal] = bone ? bone.position : transform.position;
            }
            var hips = GetBoneTransform(HumanBodyBones.Hips);
            bodyPosition = hips ? hips.position : transform.position;
        }
    }
}
