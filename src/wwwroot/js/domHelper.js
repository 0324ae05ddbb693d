// The functions that DomHelper invokes; objects returned to a .NET IJSObjectReference stay here.
export function getIJSObjectReference(element) {
    return element;
}

export function getProperty(target, property) {
    return target[property];
}

export function setProperty(target, property, value) {
    target[property] = value;
}

export function getAttribute(target, attribute) {
    return target.getAttribute(attribute);
}

export function setAttribute(target, attribute, value) {
    target.setAttribute(attribute, value);
}

export function createElement(type) {
    return document.createElement(type);
}

// Resolves once the image has loaded, so its width and height can be read.
export function createAndLoadImage(url) {
    return new Promise((resolve, reject) => {
        const img = new Image();
        img.onload = () => resolve(img);
        img.onerror = () => reject(new Error('Could not load image ' + url));
        img.src = url;
    });
}

// The observer is removed once the target has left the page, whose component is then disposed.
export function registerResizeObserver(target, dotNetRef) {
    const observer = new ResizeObserver(() => target.isConnected ? dotNetRef.invokeMethodAsync('Rescale') : observer.disconnect());
    observer.observe(target);
}

export function addDimensionsToSVG(svg, width, height) {
    const doc = new DOMParser().parseFromString(svg, 'image/svg+xml');
    doc.documentElement.setAttribute('width', width);
    doc.documentElement.setAttribute('height', height);
    return new XMLSerializer().serializeToString(doc);
}

// Draws the region (left, top, width, height) of the canvas at the render size and returns it as a
// PNG data URL.
export function extractBitmap(canvas, top, left, width, height, renderWidth, renderHeight) {
    const output = document.createElement('canvas');
    output.width = renderWidth;
    output.height = renderHeight;
    output.getContext('2d').drawImage(canvas, left, top, width, height, 0, 0, renderWidth, renderHeight);
    return output.toDataURL('image/png');
}
