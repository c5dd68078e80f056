namespace UnityEditor { internal class Placeholder { } }
