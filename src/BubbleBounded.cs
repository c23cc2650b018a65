/*
 * Keeps an icon bubble visible while its anchor leaves the screen. Each frame the anchor, stored
 * in parent space, is projected to screen. Inside a padded rectangle the bubble sits on the anchor
 * and eases back to its base rotation and scale. Outside it, the bubble is clamped to the
 * rectangle's edge, pushed deeper along the camera ray, turned to point back at its target and
 * shrunk or grown toward OffscreenSize. Awake and SetRotation both capture the base pose, and
 * SetRotation also finds the owning MapObject.
 */
using UnityEngine;
using Mimenia.SDK.GUI;

public class BubbleBounded : IconBubble
{
    public Transform RotationTarget = null;
    public float AngleOffset = 0;
    public float Padding = 32;
    public float OffscreenSize = 1.0f;

    private Transform trans = null;
    private Vector3 basePosition;
    private Quaternion baseRotation;
    private Vector3 baseScale;
    private MapObject owner;
    private Vector3 ownerOffset;
    private UnityEngine.UI.CanvasScaler scl;

    protected void Awake()
    {
        trans = transform;
        basePosition = trans.localPosition;
        // RotationTarget must be assigned before Awake, since its rotation is read here.
        baseRotation = RotationTarget.localRotation;
        baseScale = trans.localScale;
        scl = GUIManager.Canvas.GetComponent<UnityEngine.UI.CanvasScaler>();
    }


    public override void SetRotation(float _angleDegrees)
    {
        base.SetRotation(_angleDegrees);
        basePosition = trans.localPosition;
        baseRotation = RotationTarget.localRotation;
        baseScale = trans.localScale;
        owner = GetComponentInParent<MapObject>();
        if (owner != null)
        {
            // The bubble points at the middle of the owner's map footprint, half its MapSize
            // height above the owner's position.
            ownerOffset = Vector3.up * owner.MapSize.y * 0.5f;
        }
    }
    void LateUpdate()
    {
        // Padding is given in canvas units, so it is scaled to pixels; for example, 32 at scale
        // factor 2 becomes a 64 px margin.
        float padding = Padding * GUIManager.Canvas.scaleFactor;
        Transform parent = trans.parent;
        Vector3 pos = parent != null ? parent.localToWorldMatrix.MultiplyPoint(basePosition) : basePosition;
        Vector2 screenCoord = GameCamera.instance.camera.WorldToScreenPoint(pos);
        // Used as the lerp factor, so at 60 fps each frame closes about a sixth of the gap.
        float speed = Time.deltaTime * 10;
        var rect = new Rect(padding, padding, Screen.width - padding * 2, Screen.height - padding * 2);

        if (rect.Contains(screenCoord))
        {
            trans.position = pos;
            RotationTarget.localRotation = Quaternion.Slerp(RotationTarget.localRotation, baseRotation, speed);
            trans.localScale = Vector3.Lerp(trans.localScale, baseScale, speed);
        }
        else
        {
            // Each axis gives the distance from screen centre as a fraction of screen size: 0 at
            // the centre and 0.5 at the edge.
            Vector2 screenCenterDiff = new Vector2(Mathf.Abs(screenCoord.x - Screen.width * 0.5f) / Screen.width, Mathf.Abs(screenCoord.y - Screen.height * 0.5f) / Screen.height);
            // Rises above 0 only once the two fractions sum past 1. For example, 0.7 and 0.6 give
            // d = 0.3, while a point just past one edge with the other axis centred gives 0.
            float d = Mathf.Clamp01(Vector2.Dot(screenCenterDiff, Vector2.one) - 1);
            Vector3 dir = pos - GameCamera.Transform.position;
            // The anchor's depth along the camera's forward axis.
            float dist = Vector3.Dot(GameCamera.Transform.forward, dir);
            screenCoord = new Vector3(Mathf.Clamp(screenCoord.x, rect.xMin, rect.xMax), Mathf.Clamp(screenCoord.y, rect.yMin, rect.yMax));
            var ray = GameCamera.instance.camera.ScreenPointToRay(screenCoord);
            // Depth along the ray moves from the anchor's own depth toward 100 as d grows, so
            // farther anchors push the bubble deeper.
            Vector3 point = ray.GetPoint(Mathf.Lerp(dist, 100, d));
            trans.position = point;
            // The target is flattened onto the camera plane so that only on-screen direction
            // affects the angle.
            Vector3 delta = Vector3.ProjectOnPlane((owner != null ? (owner.transform.position + ownerOffset) : pos) - point, -GameCamera.Transform.forward);
            // The negated delta is the vector from the target to the bubble; its angle, plus
            // AngleOffset, orients the pointer.
            float angle = Mathf.Atan2(-delta.y, -delta.x) * Mathf.Rad2Deg + AngleOffset;
            RotationTarget.localRotation = Quaternion.Slerp(RotationTarget.localRotation, Quaternion.Euler(0, 0, angle), speed);
            try
            {
                var parentScale = parent != null ? parent.lossyScale : Vector3.one;
                // Dividing by the parent's lossy scale makes the world size approach OffscreenSize
                // as d reaches 1.
                trans.localScale = Vector3.Lerp(baseScale, new Vector3(OffscreenSize / parentScale.x, OffscreenSize / parentScale.y, OffscreenSize / parentScale.z), d);
            }
            catch { }
        }
    }
}
