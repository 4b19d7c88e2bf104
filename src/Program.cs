using System.Text.Json;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.Persistence;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Concrete;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using Microsoft.EntityFrameworkCore;

// The commission service: one route, POST /api/Commission/{method}, whose JSON body holds the
// arguments of that ICommissionServies method by parameter name.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddDbContext<CommissionContext>(options => options.UseLazyLoadingProxies()
    .UseNpgsql(Environment.GetEnvironmentVariable("CommissionConnectionString")));
builder.Services.AddScoped<IUnitOfWork, UnitOfWork>();
builder.Services.AddScoped<ICommissionServies, CommissionServies>();
var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<CommissionContext>().CreateDatabase();
}

var jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
app.MapPost("/api/Commission/{method}", async (string method, HttpRequest request, IServiceProvider services) =>
{
    var target = typeof(ICommissionServies).GetMethod(method);
    if (target == null)
    {
        return Results.NotFound();
    }
    var text = await new StreamReader(request.Body).ReadToEndAsync();
    var body = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text).RootElement;
    var arguments = target.GetParameters().Select(parameter =>
    {
        var value = body.EnumerateObject().FirstOrDefault(p => string.Equals(p.Name, parameter.Name, StringComparison.OrdinalIgnoreCase)).Value;
        if (value.ValueKind != JsonValueKind.Undefined)
        {
            return value.Deserialize(parameter.ParameterType, jsonOptions);
        }
        if (parameter.HasDefaultValue)
        {
            return parameter.DefaultValue;
        }
        return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
    }).ToArray();
    var task = (Task)target.Invoke(services.GetRequiredService<ICommissionServies>(), arguments);
    await task;
    return Results.Text(JsonSerializer.Serialize(task.GetType().GetProperty("Result").GetValue(task), jsonOptions), "application/json");
});

app.Run();

public partial class Program;
