using UnityEngine.Events;

namespace VirtualStudio3.Base3 {
    /// <summary>
    /// Timeline events; the argument is the frame the timeline starts or stops at.
    /// </summary>
    public static class ApiEvents3 {
        public static UnityEvent<int> onBeginPlay = new UnityEvent<int>();
        public static UnityEvent<int> onStop = new UnityEvent<int>();
    }
}
