// Example host: does the gateway host's part for the audio-ingest contract. It loads
// AudioIngestModule, signs callers in with the sign-in stand-in and serves AudioIngestController.
using CYVITIX.AudioIngest.Contract;
using CYVITIX.Service.Base.Services.Authentication;
using CYVITIX.Service.Base.Services.Context;
using Microsoft.AspNetCore.Authentication;
using ServiceRegister;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddModule<AudioIngestModule>();
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<IRequestData, RequestData>();
builder.Services.AddAuthentication(ConfiguredTokenHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, ConfiguredTokenHandler>(ConfiguredTokenHandler.SchemeName, null);
builder.Services.AddAuthorization();
builder.Services.AddControllers().AddApplicationPart(typeof(AudioIngestModule).Assembly);

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();
