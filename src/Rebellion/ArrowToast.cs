/*
 * A toast that lives inside an ArrowFrame. SetArrowFrame moves this toast into the frame's Root
 * panel, and must be called before any other member because _arrowFrame starts null. The setters
 * pass to the frame and rerun CalcArrowPos after a change of direction or relative position. Close
 * destroys the frame object, which takes this child toast with it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion {
    public class ArrowToast: ToastBase {
        private ArrowFrame _arrowFrame;

        public ArrowFrame ArrowFrame {
            get { return _arrowFrame; }
        }

        public override void Close() {
            Destroy(_arrowFrame.gameObject);
        }

        public void SetArrowFrame(ArrowFrame frame) {
            frame.SetPanel(transform);
            _arrowFrame = frame;
        }

        public void SetPosition(Vector2 position) {
            _arrowFrame.SetPosition(position);
        }

        public void SetDirection(ArrowFrame.ArrowDirection direction) {
            _arrowFrame.Direction = direction;
            _arrowFrame.CalcArrowPos();
        }

        public void SetPos(float pos) {
            _arrowFrame.RelativePosition = pos;
            _arrowFrame.CalcArrowPos();
        }
    }
}
