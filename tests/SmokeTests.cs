using Xunit;

public class SmokeTests
{
    [Fact]
    public void View2D_ShowsTitle()
    {
        Game.StartDebugGame();
        Assert.Equal("1 R / 1 홀 - 김민수 / 이준호 / 박성현", Game.Text("Panel_CourseView2D_1/Top/Text_Title"));
    }
}
