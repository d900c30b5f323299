/*
 * Checks that Toast.Create parents the toast to the object tagged UICanvas and puts the message in
 * its Message child's Text. With AutoHide set, the toast is still alive after 60 frames and
 * destroyed within the next 90.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class ToastTests
    {
        [Fact]
        public void AToastShowsOnTheCanvasAndHidesItselfAfterItsDuration()
        {
            EngineSetup.Fresh();
            var canvas = new GameObject("UICanvas");
            canvas.tag = "UICanvas";

            Toast toast = Toast.Create("saved", null);
            toast.AutoHide = true;

            Assert.Same(canvas.transform, toast.transform.parent);
            Assert.Equal("saved", toast.transform.Find("Message").GetComponent<Text>().text);
            Engine.RunFrames(60);
            // Unity's overloaded == reports a destroyed object as null.
            Assert.False(toast == null);
            Assert.True(Engine.RunUntil(() => toast == null, 90));
        }
    }
}
