using UnityEngine.EventSystems;

public class VRInputModule : BaseInputModule {
    public override void Process()
    {
    }
}
