/*
 * Overrides ScrollRect's three drag handlers with empty bodies, so dragging the content does
 * nothing; scrollbars and the scroll-wheel handler are left untouched.
 */
using UnityEngine.EventSystems;


namespace Gadgets
{
    /// <summary>
    /// 不接受用于拖动背景图片的.
    /// </summary>
    public class NoDragScrollRect : UnityEngine.UI.ScrollRect
    {
        public NoDragScrollRect() : base()
        {
        }

        // 三合一方法, 全部设为空(如果需要拖动就用滚动条)
        public override void OnBeginDrag(PointerEventData eventData) { }

        public override void OnDrag(PointerEventData eventData) { }

        public override void OnEndDrag(PointerEventData eventData) { }
    }
}
