// Stand-in for the Blazor.Extensions.Canvas package (not served here): runs the calls of
// Canvas2DContext on the page's canvas 2D context.
export function getContext(canvas) {
    return canvas.getContext('2d');
}

// Each call is [name, ...args]: a method of the context is called, a property is set.
export function run(context, calls) {
    for (const [name, ...args] of calls) {
        if (typeof context[name] === 'function') {
            context[name](...args);
        } else {
            context[name] = args[0];
        }
    }
}
