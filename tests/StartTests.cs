/*
 * Checks that creating and starting a scene, plus two steps, brings the bootstrap fully up.
 * Afterwards the indexer holds the controller and the bear by guid, the UI reports a loaded game,
 * and hints and products exist.
 */
using DRARITEC.IAP;
using DRARITEC.State;
using QuaroLor;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheSceneComesUpThroughTheBootstrap_InjectedIndexedAndGoing()
        {
            var scene = TestScene.Create().Start();
            TestScene.Step(2);

            Assert.NotNull(scene.ObjectIndexer.SceneController);
            Assert.Equal("guid-bear", ObjectIndexer.GetObjectByName("CHA_Bear").UniqueId.Guid);
            Assert.True(scene.UIController.GameIsLoad);
            Assert.NotNull(QuaroLorMain.Instance);
            Assert.NotEmpty(scene.HintManager.RandomHintDatas);
            Assert.NotEmpty(IAPManager.Instance.GetProducts());
        }
    }
}
