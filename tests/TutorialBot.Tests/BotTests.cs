using System.Collections.Concurrent;
using System.Diagnostics;
using Xunit;

namespace TutorialBot.Tests
{
    // Starts the Discord stand-in and the bot against it, and talks to the bot through the stand-in.
    public class BotFixture : IDisposable
    {
        readonly BlockingCollection<string> _posted = new BlockingCollection<string>();
        public readonly BlockingCollection<string> Logged = new BlockingCollection<string>();
        readonly Process _stub;
        readonly Process _bot;

        public BotFixture() : this("") { }

        protected BotFixture(string stubArguments)
        {
            // With port 0 the operating system picks a free port. stubArguments is added with no
            // separator, so it must begin with a space, as NoBanLogFixture's does.
            _stub = Start("DiscordStub.dll --urls http://127.0.0.1:0" + stubArguments, line => _posted.Add(line));
            var url = Next().Split(' ').Last();
            var ready = new ManualResetEventSlim();
            _bot = Start("TutorialBot.dll", line => { if (ready.IsSet) Logged.Add(line); else if (line.EndsWith("Ready")) ready.Set(); }, url + "/");
            // Waits up to 60 seconds; if the bot is not ready by then, the fixture fails, and with
            // it every test in the class.
            Assert.True(ready.Wait(TimeSpan.FromSeconds(60)), "the bot did not get ready");
        }

        static Process Start(string arguments, Action<string> onLine, string apiUrl = null)
        {
            var info = new ProcessStartInfo("dotnet", arguments) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true };
            if (apiUrl != null)
            {
                info.Environment["DISCORD_API_URL"] = apiUrl;
                info.Environment["DISCORD_TOKEN"] = "MTAw.stub.0000000000000000000000000000000000000000000000000";
            }
            var process = Process.Start(info);
            process.OutputDataReceived += (_, e) => { if (e.Data != null) onLine(e.Data); };
            process.BeginOutputReadLine();
            return process;
        }

        string Next() => _posted.TryTake(out var line, TimeSpan.FromSeconds(10)) ? line : null;

        public List<string> Say(string message, int lines)
        {
            _stub.StandardInput.WriteLine(message);
            // Reads the given number of lines, but the first timeout ends the list early, so a
            // missing reply shows up as a shorter list. When lines is 0, nothing is read, and any
            // late output is left for the next Say.
            return Enumerable.Range(0, lines).Select(_ => Next()).TakeWhile(line => line != null).ToList();
        }

        public void Dispose()
        {
            _bot.Kill(true);
            _stub.Kill(true);
        }
    }

    public sealed class NoBanLogFixture : BotFixture
    {
        public NoBanLogFixture() : base(" --guild " + GuildWithoutBanLog()) { }

        static string GuildWithoutBanLog()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "guild-without-ban-log.json");
            File.WriteAllText(path, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "guild.json")).Replace("642698444431032330", "11"));
            return path;
        }
    }

    public class BanWithoutLogChannelTests : IClassFixture<NoBanLogFixture>
    {
        readonly NoBanLogFixture _discord;

        public BanWithoutLogChannelTests(NoBanLogFixture discord) => _discord = discord;

        [Fact]
        public void BanInAServerWithoutTheLogChannelSucceeds()
        {
            // Only two lines are expected, the ban and the reply in #general; unlike the same ban
            // in BotTests, no #ban-log line follows.
            Assert.Equal(new[]
            {
                "banned bob, reason: spam",
                BotTests.General(":white_check_mark: <@103> was banned\\n**Reason** spam User Ban Log")
            }, _discord.Say("mod: ban bob spam", 2));
            // After the ban, the bot still answers commands, and its own output for this message
            // is "> rock".
            Assert.Equal(new[] { BotTests.General("Kámen") }, _discord.Say("alice: rock", 1));
            Assert.Equal("> rock", _discord.Logged.TryTake(out var logged, TimeSpan.FromSeconds(10)) ? logged : null);
        }
    }

    public class BotTests : IClassFixture<BotFixture>
    {
        readonly BotFixture _discord;

        public BotTests(BotFixture discord) => _discord = discord;

        internal static string General(string text) => "#general TutorialBot: " + text;

        [Theory]
        [InlineData("help", "Potřebuješ pomoct? Tak si dej kámen.")]
        [InlineData("Kamen", "Kámen")]
        [InlineData("Kámen", "Kámen")]
        [InlineData("kamen", "Kámen")]
        [InlineData("kAmen", "Kámen")]
        [InlineData("kMen", "Kámen")]
        [InlineData("kamEn", "Kámen")]
        [InlineData("kameN", "Kámen")]
        [InlineData("a", "Kámen")]
        [InlineData("rock", "Kámen")]
        [InlineData("asd", "Nespamuj mrdko! - Kámen")]
        [InlineData("gay", "Ne!? Kámen je gay!")]
        [InlineData("png", "https://media.example/rock.png")]
        [InlineData("amongus", "https://media.example/amongus.mp4")]
        [InlineData("amogus", "https://media.example/amongus.mp4")]
        [InlineData("Dwayne Johnson", "https://media.example/dwayne.png")]
        [InlineData("Dwayne", "https://media.example/dwayne.png")]
        [InlineData("Dw", "https://media.example/dwayne.png")]
        public void FixedReplyCommandsAnswerInGeneral(string command, string reply)
        {
            // Each command from alice must produce exactly one line in #general; a second line
            // would be picked up by the next Say.
            Assert.Equal(new[] { General(reply) }, _discord.Say("alice: " + command, 1));
        }

        [Fact]
        public void CommandsListPostsItsElevenLinesInOrder()
        {
            var names = new[] { "spam Kámen", "asd", "spam Kámen", "gay", "rock", "help", "a", "Kámen", "Dwayne Johnson", "Dwayne", "Dw" };
            // The eleven names come back in this order, repeats included, one post each.
            Assert.Equal(names.Select(name => General($"[Command({name})]")), _discord.Say("alice: -k commands", 11));
        }

        [Fact]
        public void ModeratorBansTheMemberAndLogsIt()
        {
            Assert.Equal(new[]
            {
                "banned bob, reason: spam",
                General(":white_check_mark: <@103> was banned\\n**Reason** spam User Ban Log"),
                "#ban-log TutorialBot: <@103> was banned\\n**Reason** spam\\n**Moderator** <@101> User Ban Log"
            }, _discord.Say("mod: ban bob spam", 3));
            Assert.Equal("banned 103, reason: Not specified", _discord.Say("mod: ban bob", 3)[0]);
        }

        [Fact]
        public void BanWithoutBanMembersIsRefused()
        {
            Assert.Equal(new[] { General("You don't have the permission ``ban_member``!") }, _discord.Say("alice: ban mod spam", 1));
        }

        [Fact]
        public void BanWithoutUserAsksForOne()
        {
            Assert.Equal(new[] { General("Please specify a user!") }, _discord.Say("mod: ban", 1));
        }

        [Fact]
        public void OnlyCommandsGetAnswersAndTheBotIgnoresItself()
        {
            // With 0 lines, Say returns at once. If "hello" had produced a reply, that reply would
            // come back in place of the expected one in the next Say, so the "rock" check below
            // also covers it.
            Assert.Empty(_discord.Say("alice: hello", 0));
            Assert.Equal(new[] { General("Kámen") }, _discord.Say("alice: rock", 1));
            Assert.Equal(new[] { General("Potřebuješ pomoct? Tak si dej kámen.") }, _discord.Say("alice: help", 1));
        }
    }
}
