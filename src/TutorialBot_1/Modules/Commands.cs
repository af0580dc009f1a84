/*
 * Registers text commands with the Discord.Net command service: each method marked with [Command]
 * becomes a command triggered by the attribute string. Most of them reply in the channel where the
 * command was used, with a fixed text or media link, and write a marker line to the console.
 * Program loads this module by scanning its entry assembly, so a new command only needs a new
 * public method with the attribute here. The ban command is the one with input and side effects:
 * it checks the caller's permission, bans the named member, confirms in the channel and copies a
 * log embed to a fixed channel.
 */
using System;
using System.Threading.Tasks;
using Discord;
using Discord.Commands;

namespace TutorialBot.Modules
{
    /// <summary>
    /// ModuleBase supplies Context, which holds the triggering message, its channel, its guild and
    /// the client, and ReplyAsync, which posts to that message's channel. A new instance is created
    /// for each command run, so a field here would not keep its value between commands.
    /// </summary>
    public class Commands : ModuleBase<SocketCommandContext>
    {
        /// <summary>
        /// Many of the methods below send the same reply and differ only in their trigger; dispatch
        /// uses the attribute text, never the method name.
        /// </summary>
        [Command("Kamen")]
        public async Task Kámen8()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> Kámen");
        }
        [Command("Kámen")]
        public async Task Kámen7()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> Kámen");
        }
        [Command("kamen")]
        public async Task Kámen6()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> Kámen");
        }
        [Command("kAmen")]
        public async Task Kámen5()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> Kámen");
        }
        [Command("kMen")]
        public async Task Kámen4()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> Kámen");
        }
        [Command("kamEn")]
        public async Task Kámen3()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> Kámen");
        }
        [Command("kameN")]
        public async Task Kámen2()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> Kámen");
        }
        [Command("a")]
        public async Task Kámen1()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> Kámen");
        }
        [Command("help")]
        public async Task Help()
        {
          await ReplyAsync("Potřebuješ pomoct? Tak si dej kámen.");
          Console.WriteLine("> help");
        }
        [Command("rock")]
        public async Task rock()
        {
          await ReplyAsync("Kámen");
          Console.WriteLine("> rock");
        }
        [Command("asd")]
        public async Task asd()
        {
          await ReplyAsync("Nespamuj mrdko! - Kámen");
          Console.WriteLine("> asd");
        }
        [Command("gay")]
        public async Task kámenjegay()
        {
          await ReplyAsync("Ne!? Kámen je gay!");
          Console.WriteLine("> gay");
        }
        [Command("png")]
        public async Task png()
        {
          await ReplyAsync("https://media.example/rock.png");
          Console.WriteLine("> png");
        }
        [Command("amongus")]
        public async Task amongus()
        {
          await ReplyAsync("https://media.example/amongus.mp4");
          Console.WriteLine("> amongus");
        }
        [Command("amogus")]
        public async Task amogus()
        {
          await ReplyAsync("https://media.example/amongus.mp4");
          Console.WriteLine("> amogus");
        }
        public async Task test()
        {
          await ReplyAsync("test");
          Console.WriteLine("> test");
        }
        /// <summary>
        /// Each ReplyAsync is awaited before the next starts, so every listing line is posted as
        /// its own message, in this order.
        /// </summary>
        [Command("-k commands")]
        public async Task commands()
        {
          await ReplyAsync("[Command(spam Kámen)]");
          await ReplyAsync("[Command(asd)]");
          await ReplyAsync("[Command(spam Kámen)]");
          await ReplyAsync("[Command(gay)]");
          await ReplyAsync("[Command(rock)]");
          await ReplyAsync("[Command(help)]");
          await ReplyAsync("[Command(a)]");
          await ReplyAsync("[Command(Kámen)]");
          await ReplyAsync("[Command(Dwayne Johnson)]");
          await ReplyAsync("[Command(Dwayne)]");
          await ReplyAsync("[Command(Dw)]");
          Console.WriteLine("> commands");
        }
        /// <summary>
        /// This trigger and the two after it post the same image link under three different trigger
        /// strings.
        /// </summary>
        [Command("Dwayne Johnson")]
        public async Task Dwayne_Johnson()
        {
          await ReplyAsync("https://media.example/dwayne.png");
          Console.WriteLine("> help");
          Console.WriteLine("> Dwayne Johnson");
        }
        [Command("Dwayne")]
        public async Task Dwayne_Johnson2()
        {
          await ReplyAsync("https://media.example/dwayne.png");
          Console.WriteLine("> Dwayne");
        }
        [Command("Dw")]
        public async Task Dwayne_Johnson3()
        {
          await ReplyAsync("https://media.example/dwayne.png");
          Console.WriteLine("> dw");
        }
        /// <summary>
        /// RequireUserPermission is a precondition checked before the body runs. If the caller
        /// lacks Ban Members, the body is skipped and ErrorMessage becomes the result's
        /// ErrorReason, which Program's handler posts back to the channel.
        /// </summary>
        [Command("ban")]
        [RequireUserPermission(GuildPermission.BanMembers, ErrorMessage = "You don't have the permission ``ban_member``!")]
        public async Task BanMember(IGuildUser user = null, [Remainder] string reason = null)
        {
            // Because user defaults to null, a bare ban reaches this prompt instead of failing to
            // parse. Because reason is a Remainder parameter, every word after the user is kept as
            // one string.
            if (user == null)
            {
                await ReplyAsync("Please specify a user!");
                return;
            }

            if (reason == null) reason = "Not specified";

            // The 1 is the number of days of the user's recent messages that Discord deletes along
            // with the ban. If this call throws, neither confirmation below is sent.
            await Context.Guild.AddBanAsync(user, 1, reason);

            EmbedBuilder EmbedBuilder = new EmbedBuilder().WithDescription(":white_check_mark: " + user.Mention + " was banned\n**Reason** " + reason).WithFooter(footer =>
            {
                footer.WithText("User Ban Log").WithIconUrl("https://i.imgur.com/6Bi17B3.png");
            });
            Embed embed = EmbedBuilder.Build();
            // The text is null and text-to-speech is off, so the message carries only the embed.
            await ReplyAsync(null, false, embed);
            

            // GetChannel returns null when the ID is not in the client's cache, and the as cast
            // gives null for a channel that is not a text channel. In either case the null check
            // below skips the log message.
            var logChannel = Context.Client.GetChannel(642698444431032330) as ITextChannel;

            // The log copy adds the moderator's mention, which the public confirmation leaves out.
            EmbedBuilder EmbedBuilderLog = new EmbedBuilder().WithDescription(user.Mention + " was banned\n**Reason** " + reason + "\n**Moderator** " + Context.User.Mention).WithFooter(footer =>
            {
                footer.WithText("User Ban Log").WithIconUrl("https://i.imgur.com/6Bi17B3.png");
            });
            Embed embedLog = EmbedBuilderLog.Build();
            if (logChannel != null) await logChannel.SendMessageAsync(null, false, embedLog);
        }
    }
}
