/*
 * Scene contract: Update returns the next SceneChange; Draw renders the scene.
 */
namespace Gateways
{
	enum SceneChange
	{
		None,Title,Game,Upsell,Quit
	}
	
	interface IScene
	{
		SceneChange Update();
		void Draw();
	}
}
