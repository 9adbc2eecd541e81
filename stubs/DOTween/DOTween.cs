// Stand-in for DOTween (DG.Tweening): the game's files import the namespace and call nothing in it.
namespace DG.Tweening {
  static class Imported { }
}
