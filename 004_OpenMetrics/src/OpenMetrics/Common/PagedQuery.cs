/*
 * Holds paging settings for a query over T: a page size, a timeout, and a function that turns a
 * query into an ordered one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

internal sealed class PagedQuery<T>
{
    private ushort pageSize;
    private uint timeout;
    private Func<IQueryable<T>, IOrderedQueryable<T>> sorter;

    /// <summary>
    /// A ushort already caps at 65535, so validation can only reject zero, and only when
    /// DataAnnotations validation runs.
    /// </summary>
    [Range(1, 65535)]
    public ushort PageSize
    {
        get => pageSize;
        set => pageSize = value;
    }

    public uint GetTimeout() => timeout;

    public void SetTimeout(uint value) => timeout = value;

    public Func<IQueryable<T>, IOrderedQueryable<T>> GetSorter() => sorter;

    public void SetSorter(Func<IQueryable<T>, IOrderedQueryable<T>> value) => sorter = value;
}
