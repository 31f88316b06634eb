/*
 * Limits how many asynchronous operations run at once using one semaphore shared by every call on
 * the instance; a null limit means 10.
 */
namespace lanleRa.ConnectorLib.Rest;

public class Throttle
{
    private readonly SemaphoreSlim _semaphore;

    public Throttle(int? maxConcurrency)
    {
        _semaphore = new SemaphoreSlim(maxConcurrency ?? 10);
    }

    public async Task<IEnumerable<T>> WhenAll<T>(IEnumerable<Func<Task<T>>> taskFactories)
    {
        // Task.WhenAll enumerates the lazy Select, so every wrapper starts at once and waits its
        // turn; results keep the input order.
        return await Task.WhenAll(taskFactories.Select(taskFactory => When(taskFactory)));
    }

    public async Task WhenAll(IEnumerable<Func<Task>> taskFactories)
    {
        await Task.WhenAll(taskFactories.Select(async taskFactory =>
        {
            try
            {
                await _semaphore.WaitAsync();
                await taskFactory();
            }
            finally
            {
                _semaphore.Release();
            }
        }));
    }

    public async Task<T> When<T>(Func<Task<T>> taskFactory)
    {
        try
        {
            // Release in finally frees the slot even when the factory throws, so a failed task
            // does not shrink the limit.
            await _semaphore.WaitAsync();
            return await taskFactory();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public async Task When(Func<Task> taskFactory)
    {
        try
        {
            await _semaphore.WaitAsync();
            await taskFactory();
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
