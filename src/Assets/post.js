// The post page: pictures are kept in tmpsrc until the page is shown, and clicks are reported to
// the app through window.external.notify as "img|<html>" or "link|<href>".

function showImages(root) {
    var elements = root.querySelectorAll('[tmpsrc]');
    for (var i = 0; i < elements.length; i++)
        elements[i].setAttribute('src', elements[i].getAttribute('tmpsrc'));
}

function setContent(html) {
    var content = document.getElementById('content');
    content.innerHTML = html;
    showImages(content);
}

function closest(element, tagName) {
    for (; element && element.tagName; element = element.parentNode)
        if (element.tagName.toUpperCase() == tagName)
            return element;
    return null;
}

window.onload = function () {
    showImages(document);
};

document.onclick = function (e) {
    e = e || window.event;
    var target = e.target || e.srcElement;

    // Elements with their own onclick (the video placeholders) have already reported the click.
    for (var element = target; element && element.getAttribute; element = element.parentNode)
        if (element.getAttribute('onclick'))
            return true;

    var link = closest(target, 'A');
    if (target.tagName && target.tagName.toUpperCase() == 'IMG' && target.getAttribute('noclick') != '1')
        window.external.notify('img|' + (link || target).outerHTML);
    else if (link)
        window.external.notify('link|' + link.href);
    else
        return true;

    if (e.preventDefault)
        e.preventDefault();
    e.returnValue = false;
    return false;
};
