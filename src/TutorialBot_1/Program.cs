/*
 * Starts the bot: builds a gateway client and a command service, puts both in a service container,
 * hooks message handling, logs in with a token read from the environment, and then waits forever.
 * HandleCommandAsync handles each incoming message: it drops non-user and bot messages and passes
 * the rest to the command service, which matches them against the loaded modules. Handlers are
 * attached and modules loaded before StartAsync, so messages that arrive right after the
 * connection opens are already handled.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Discord;
using Discord.Commands;
using Discord.Net.Rest;
using Discord.WebSocket;
using Microsoft.Extensions.DependencyInjection;

namespace TutorialBot
{

    class Program
    {
        DiscordSocketClient _client;
        CommandService _commands;
        IServiceProvider _services;

        /// <summary>
        /// Main blocks on the async startup, and RunBotAsync never completes, so the process keeps
        /// running until it is stopped.
        /// </summary>
        static void Main(string[] args)
        => new Program().RunBotAsync().GetAwaiter().GetResult();

        public async Task RunBotAsync()
        {
            // MessageContent lets the bot read the text of ordinary messages, which command
            // matching needs. It is a privileged intent, so it must also be enabled for the bot on
            // Discord's side.
            var config = new DiscordSocketConfig { GatewayIntents = GatewayIntents.AllUnprivileged | GatewayIntents.MessageContent };
            string apiUrl = Environment.GetEnvironmentVariable("DISCORD_API_URL");
            // When DISCORD_API_URL is set, REST requests are sent to that base URL instead of the
            // default Discord API.
            if (apiUrl != null) config.RestClientProvider = _ => DefaultRestClientProvider.Instance(apiUrl);
            _client = new DiscordSocketClient(config);
            _commands = new CommandService();

            // Both objects are singletons, so modules resolved through this provider get the same
            // client and command service.
            _services = new ServiceCollection()
                .AddSingleton(_client)
                .AddSingleton(_commands)
                .BuildServiceProvider();


            string token = Environment.GetEnvironmentVariable("DISCORD_TOKEN") ?? "YOUR_BOT_TOKEN";

            _client.Log += _client_Log;

            await RegisterCommandsAsync();

            await _client.LoginAsync(TokenType.Bot, token);
            await _client.StartAsync();

            // The client runs on its own event handlers, so this infinite wait only keeps the
            // method from returning.
            await Task.Delay(-1);
        }

        private Task _client_Log(LogMessage arg)
        {
            Console.WriteLine(arg);
            return Task.CompletedTask;
        }

        public async Task RegisterCommandsAsync()
        {
            _client.MessageReceived += HandleCommandAsync;

            await _commands.AddModulesAsync(Assembly.GetEntryAssembly(), _services);
        }

        private async Task HandleCommandAsync(SocketMessage arg)
        {
            // The cast gives null for system messages and any other message that is not a
            // SocketUserMessage, and those are dropped here.
            var message = arg as SocketUserMessage;
            if (message == null) return;
            var context = new SocketCommandContext(_client, message);

            if (message.Author.IsBot) return;

            int argPos = 0;
            // argPos is moved past any matched prefix and tells ExecuteAsync where the command
            // name starts.
            if(message.HasStringPrefix("", ref argPos))
            {
              var result = await _commands.ExecuteAsync(context, argPos, _services);
              // Every failure is written to the console, but only failed preconditions, such as
              // the ban permission check, are sent to the channel. On success Error has no value,
              // so the comparison below is false.
              if (!result.IsSuccess)
                     Console.WriteLine(result.ErrorReason);
              if(result.Error.Equals(CommandError.UnmetPrecondition))
                await message.Channel.SendMessageAsync(result.ErrorReason);
            }
        }





    }

}
