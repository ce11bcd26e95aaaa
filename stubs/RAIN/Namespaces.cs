// Stand-in for the RAIN AI library's namespaces and editor attributes that the scripts import.
using System;

namespace RAIN.Serialization
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class RAINSerializableClass : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class RAINElement : Attribute
    {
        public RAINElement(string elementName) { ElementName = elementName; }
        public string ElementName { get; private set; }
    }
}

namespace RAIN.Core { internal static class Placeholder { } }
namespace RAIN.Action { internal static class Placeholder { } }
namespace RAIN.Belief { internal static class Placeholder { } }
namespace RAIN.Motion { internal static class Placeholder { } }
namespace RAIN.Navigation { internal static class Placeholder { } }
namespace RAIN.Navigation.Graph { internal static class Placeholder { } }
namespace RAIN.Navigation.Targets { internal static class Placeholder { } }
namespace RAIN.Perception { internal static class Placeholder { } }
namespace RAIN.Util { internal static class Placeholder { } }
