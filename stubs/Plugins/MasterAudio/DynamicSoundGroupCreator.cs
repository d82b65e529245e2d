// Stand-in for Master Audio's DynamicSoundGroupCreator (DarkTonic.MasterAudio): a component whose
// child objects are sound groups (named after the children). CreateItems adds them to MasterAudio,
// RemoveItems takes them out; on Start it creates them when createOnAwake is set, and on destroy it
// removes them when removeGroupsOnSceneChange is set.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        public bool createOnAwake = true;
        public bool removeGroupsOnSceneChange = true;

        private readonly List<string> created = new List<string>();

        private void Start()
        {
            if (createOnAwake) CreateItems();
        }

        private void OnDestroy()
        {
            if (removeGroupsOnSceneChange) RemoveItems();
        }

        public void CreateItems()
        {
            MasterAudio ma = MasterAudio.Instance;
            for (int i = 0; i < transform.childCount; i++)
            {
                string groupName = transform.GetChild(i).name;
                if (created.Contains(groupName)) continue;
                created.Add(groupName);
                ma.AddCreatedGroup(groupName);
            }
        }

        public void RemoveItems()
        {
            if (created.Count == 0) return;
            MasterAudio ma = MasterAudio.Existing;
            if (ma != null)
                foreach (string groupName in created) ma.RemoveCreatedGroup(groupName);
            created.Clear();
        }
    }
}
